// Plain stand-in for WPF's System.Windows.Media.Media3D.Vector3D (PresentationCore, which Mono lacks): only the members src/ calls.
namespace System.Windows.Media.Media3D
{
	/// <summary>A direction in 3D space.</summary>
	public struct Vector3D
	{
		public Vector3D(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; set; }

		public double Y { get; set; }

		public double Z { get; set; }
	}
}
