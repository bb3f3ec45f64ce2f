// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Configuration.WellKnownToleranceLimits (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Configuration
{
	/// <summary>The kinds of limits a characteristic has.</summary>
	public enum WellKnownToleranceLimits
	{
		/// <summary>The specification limits (the tolerance itself).</summary>
		SpecificationLimits,

		/// <summary>The warning limits, as <see cref="ToleranceLimitsConfiguration.WarningLimits"/> defines them.</summary>
		WarningLimits
	}
}
