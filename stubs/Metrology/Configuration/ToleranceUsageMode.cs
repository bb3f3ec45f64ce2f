// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Configuration.ToleranceUsageMode (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Configuration
{
	/// <summary>The point the usage of a tolerance is measured from.</summary>
	public enum ToleranceUsageMode
	{
		/// <summary>From the nominal value (the middle of the tolerance when there is no nominal value inside it).</summary>
		RelativeToNominal = 0,

		/// <summary>From the middle of the tolerance.</summary>
		RelativeToMiddleOfTolerance = 1
	}
}
