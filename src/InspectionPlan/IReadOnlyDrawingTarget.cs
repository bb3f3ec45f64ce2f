namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region using

	using System.Windows;

	#endregion

	/// <summary>
	/// Gets the target in a technical drawing.
	/// </summary>
	public interface IReadOnlyDrawingTarget
	{
		/// <summary>
		/// The target point of picture related elements.
		/// </summary>
		Point? GetDrawingTarget();
	}
}
