namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	/// <summary>
	/// Specifies which objects should be traversed.
	/// </summary>
	public enum EnumerationMode
	{
		/// <summary>
		/// Search deep (children before siblings).
		/// </summary>
		AllDepthFirst,

		/// <summary>
		/// Search wide (siblings before children).
		/// </summary>
		AllBreadthFirst,

		/// <summary>
		/// Only search parts (depth first).
		/// </summary>
		Parts,

		/// <summary>
		/// Only search child parts (depth first).
		/// </summary>
		ChildParts,

		/// <summary>
		/// Search all characteristics (depth first).
		/// </summary>
		ChildCharacteristics,

		/// <summary>
		/// Search characteristics on first level (depth first).
		/// </summary>
		Characteristics,

		/// <summary>
		/// Search characteristics on all levels (depth first).
		/// </summary>
		OwnedCharacteristics
	}
}
