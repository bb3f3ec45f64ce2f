// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler.IUpgradeHandler (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler
{
	using Newtonsoft.Json.Linq;

	/// <summary>Brings stored configurations written by older versions up to date before they are read.</summary>
	public interface IUpgradeHandler
	{
		/// <summary>The current form of <paramref name="configurationTree"/> (it may be changed in place and returned).</summary>
		JToken Upgrade(JToken configurationTree);
	}
}
