// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Limits.Tolerance (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	/// <summary>A pair of lower and upper limits; a missing side is null.</summary>
	public sealed class Tolerance
	{
		public static readonly Tolerance Unbounded = new Tolerance(null, null);

		public Tolerance(double? lowerTol, double? upperTol)
		{
			LowerTol = lowerTol;
			UpperTol = upperTol;
		}

		public double? LowerTol { get; }

		public double? UpperTol { get; }

		/// <summary>True when neither side is limited.</summary>
		public bool IsUnbounded => LowerTol == null && UpperTol == null;
	}
}
