// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Statistics.StatisticsConfiguration (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Statistics
{
	/// <summary>
	/// The settings of the statistics evaluation, stored on the server as JSON ("Statistics.settings").
	/// The library only passes it on, so the stand-in carries no settings of its own.
	/// </summary>
	public class StatisticsConfiguration
	{
		/// <summary>A new configuration with the default settings.</summary>
		public static StatisticsConfiguration Default => new StatisticsConfiguration();
	}
}
