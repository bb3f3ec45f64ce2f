namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	/// <summary>
	/// The group type for a characteristic group.
	/// </summary>
	public enum CharacteristicGroupType : ushort
	{
		/// <summary>
		/// All characteristics are displayed, with entries which only
		/// differ in the measurement value occupying a single line.
		/// </summary>
		None = 1,

		/// <summary>
		/// All characteristics are grouped by their actual value.
		/// </summary>
		Logical = 2
	}
}
