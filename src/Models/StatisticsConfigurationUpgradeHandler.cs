namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Models
{
	#region using

	using Newtonsoft.Json.Linq;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler;

	#endregion

	/// <summary>
	/// Upgrade handler of the statistics settings ("Statistics.settings"). Their stored form has not
	/// changed, so a stored tree is read as it is.
	/// </summary>
	public class StatisticsConfigurationUpgradeHandler : IUpgradeHandler
	{
		public JToken Upgrade(JToken configurationTree)
		{
			return configurationTree;
		}
	}
}
