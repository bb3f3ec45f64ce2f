namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region using

	using System;
	using System.Collections.Generic;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	#endregion

	/// <summary>
	/// An object which can contain child objects.
	/// </summary>
	/// <seealso cref="IReadOnlyCadLocation" />
	/// <seealso cref="IReadOnlyDrawingTarget" />
	public interface IInspectionPlanEntity : IFormattable, IReadOnlyCadLocation, IAttributeCollection, IReadOnlyDrawingTarget
	{
		/// <summary>
		/// The parent entity. Only <c>null</c> for the root entity.
		/// </summary>
		IInspectionPlanEntity Parent
		{
			get;
		}

		/// <summary>
		/// The UUID of this entity.
		/// </summary>
		Guid Uuid
		{
			get;
		}

		/// <summary>
		/// The version of this entity.
		/// </summary>
		uint Version
		{
			get;
		}

		string Comment
		{
			get;
		}

		PathInformation Path
		{
			get;
		}

		/// <summary>
		/// The point in time for which the information belongs. (Not the current one if reading history)
		/// </summary>
		DateTime Timestamp
		{
			get;
		}

		/// <summary>
		/// The type here is InspectionPlanEntity, not this interface.
		/// </summary>
		InspectionPlanEntity Type
		{
			get;
		}

		/// <summary>
		/// The name attribute if the entity is set; otherwise an empty string.
		/// </summary>
		string Name
		{
			get;
		}

		/// <summary>
		/// Snapshots of this entity; each one's Timestamp gives the point in time it belongs to.
		/// </summary>
		IEnumerable<IInspectionPlanEntity> History
		{
			get;
		}

		/// <summary>
		/// Gets the attribute identified by <paramref name="key" />.
		/// </summary>
		/// <param name="key">The key which references the attribute.</param>
		/// <returns>The attribute value of null if <paramref name="key" /> is an invalid key.</returns>
		object this[ ushort key ]
		{
			get;
		}

		/// <summary>
		/// This entity as of date; the keyed getters that take a date read from that state.
		/// </summary>
		IInspectionPlanEntity this[ DateTime date ]
		{
			get;
		}

		/// <summary>
		/// Gets the attribute identified by <paramref name="key" />.
		/// </summary>
		/// <param name="key">The key which references the attribute.</param>
		/// <param name="date">The index</param>
		/// <returns>The attribute value or <c>null</c> if <paramref name="key" /> is an invalid key.</returns>
		object this[ ushort key, DateTime date ]
		{
			get;
		}

		/// <summary>
		/// Determines whether the attribute does exist and has a value.
		/// </summary>
		/// <param name="key">The attribute key.</param>
		/// <returns>
		/// <c>true</c> if the attribute does exist and has a value; otherwise <c>false</c>
		/// </returns>
		/// <seealso cref="EntityValueExists"/>
		bool HasEntityValue( ushort key );

		/// <summary>
		/// Determines whether the attribute does exist.
		/// </summary>
		/// <param name="key">The attribute key.</param>
		/// <returns><c>true</c> if the attribute does exist; otherwise, <c>false</c>.</returns>
		/// <seealso cref="HasEntityValue"/>
		bool EntityValueExists( ushort key );

		/// <summary>
		/// Returns an array, so callers get every attribute at once instead of querying key by key.
		/// </summary>
		AttributeValue[] GetAllAttributes();

		/// <summary>
		/// Gets the number attribute identified by <paramref name="key" />.
		/// </summary>
		/// <param name="key">The key which references the number.</param>
		/// <returns>The number attribute value or <c>null</c>.</returns>
		double? GetNumber( ushort key );

		/// <summary>
		/// Same as GetNumber(key), but the value is read as of date.
		/// </summary>
		double? GetNumber( ushort key, DateTime date );

		/// <summary>
		/// Nullable like GetNumber, so callers must handle an attribute with no date value.
		/// </summary>
		DateTime? GetDate( ushort key );

		DateTime? GetDate( ushort key, DateTime date );

		/// <summary>
		/// Gets the text attribute identified by <paramref name="key" />.
		/// </summary>
		/// <param name="key">The key which references the text.</param>
		/// <returns>The text attribute value or <c>null</c>.</returns>
		string GetStringOrNull( ushort key );

		/// <summary>
		/// Gets the text attribute identified by <paramref name="key" />. This method tries to interpret the value of <paramref name="key" />
		/// as catalog nodeID and resolves it to its corresponding text if possible. Otherwise it returns the value as a string.
		/// </summary>
		/// <param name="key">The key which references the text.</param>
		/// <returns>The text attribute value or <c>null</c>.</returns>
		string GetString( ushort key );

		/// <summary>
		/// Gets the text attribute identified by <paramref name="key" />. This method tries to interpret the value of <paramref name="key" />
		/// as catalog nodeID and resolves it to its corresponding text if possible. Otherwise it returns the value as a string.
		/// </summary>
		/// <param name="key">The key which references the text.</param>
		/// <param name="provider">The provider</param>
		/// <returns>The text attribute value or <c>null</c>.</returns>
		string GetString( ushort key, IFormatProvider provider );

		/// <summary>
		/// Same as GetString(key), read as of date; catalog node IDs are resolved where possible.
		/// </summary>
		string GetString( ushort key, DateTime date );

		/// <summary>
		/// Combines the date overload with an explicit format provider for the text conversion.
		/// </summary>
		string GetString( ushort key, DateTime date, IFormatProvider provider );

		/// <summary>
		/// Tries to interpret the value of <paramref name="key" /> as catalog nodeID and resolves it to its corresponding catalog entry if possible.
		/// </summary>
		/// <param name="key">The key which references a catalog entry.</param>
		/// <returns>The corresponding catalog entry or <c>null</c>.</returns>
		CatalogEntry GetCatalogueEntry( ushort key );

		/// <summary>
		/// Date form of GetCatalogueEntry; it also yields null when the value does not resolve to a
		/// catalog entry.
		/// </summary>
		CatalogEntry GetCatalogueEntry( ushort key, DateTime date );
	}
}
