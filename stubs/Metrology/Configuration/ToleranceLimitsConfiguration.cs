// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Configuration.ToleranceLimitsConfiguration (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Configuration
{
	using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

	/// <summary>How limits are derived from tolerances; stored as JSON (see <see cref="FileName"/>).</summary>
	public class ToleranceLimitsConfiguration
	{
		/// <summary>The name of the settings file on the server.</summary>
		public const string FileName = "ToleranceLimits.settings";

		/// <summary>A new configuration with the default settings (no automatic warning limits).</summary>
		public static ToleranceLimitsConfiguration Default => new ToleranceLimitsConfiguration();

		public ToleranceUsageMode ToleranceUsageMode { get; set; }

		public ToleranceLimits WarningLimits { get; set; } = new ToleranceLimits();

		internal ToleranceLimits GetLimits(WellKnownToleranceLimits limit)
		{
			return limit == WellKnownToleranceLimits.WarningLimits ? WarningLimits : null;
		}
	}
}
