namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region using

	#endregion

	/// <summary>
	/// Provides access to any attribute.
	/// </summary>
	public interface IAttributeCollection
	{
		/// <summary>
		/// Gets the attribute identified by <paramref name="key" />.
		/// </summary>
		/// <param name="key">The key which references the attribute.</param>
		/// <returns>The attribute value or <c>null</c>.</returns>
		object GetValue( ushort key );
	}
}
