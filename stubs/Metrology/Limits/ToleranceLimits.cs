// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Limits.ToleranceLimits (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	/// <summary>
	/// The settings of one kind of limits (e.g. warning limits): either computed as a share of the tolerance
	/// (<see cref="AutoLimit"/>, <see cref="AutoLimitToleranceUsage"/> in percent) or read from the characteristic's attributes.
	/// </summary>
	public class ToleranceLimits
	{
		public bool AutoLimit { get; set; }

		/// <summary>The share of the tolerance the automatic limits take, in percent (0 to 100).</summary>
		public double AutoLimitToleranceUsage { get; set; } = 100;

		/// <summary>The attribute holding the lower limit when it is not computed, if any.</summary>
		public ushort? LowerLimitKey { get; set; }

		/// <summary>The attribute holding the upper limit when it is not computed, if any.</summary>
		public ushort? UpperLimitKey { get; set; }
	}
}
