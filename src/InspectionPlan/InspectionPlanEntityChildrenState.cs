namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region using

	#endregion

	/// <summary>
	/// Determines whether an item has children or not. If the children state is unknown a server request is needed to determine it.
	/// </summary>
	public enum InspectionPlanEntityChildrenState
	{
		/// <summary>
		/// The item has children.
		/// </summary>
		HasChildren,

		/// <summary>
		/// The item has no children.
		/// </summary>
		HasNoChildren,

		/// <summary>
		/// The item has not been fetched yet.
		/// </summary>
		NotFetchedYet
	}
}
