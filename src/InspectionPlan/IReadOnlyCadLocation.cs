namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region using

	using System.Windows.Media.Media3D;

	#endregion

	/// <summary>
	/// Gets the 3D position and the 3D orientation in the CAD-model
	/// </summary>
	public interface IReadOnlyCadLocation
	{
		/// <summary>
		/// Nullable, since an entity may have no CAD position; check HasValue before use.
		/// </summary>
		Point3D? GetCadLocation();

		/// <summary>
		/// The <see cref="T:System.Windows.Media.Media3D.Vector3D" /> of that is perpendicular to the plane.
		/// </summary>
		Vector3D? GetCadDirection();
	}
}
