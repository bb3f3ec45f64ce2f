// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations.IConfigurationLocation (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations
{
	using System.Threading.Tasks;
	using Newtonsoft.Json.Linq;
	using Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog;

	/// <summary>A place where a configuration is stored as a JSON tree.</summary>
	public interface IConfigurationLocation
	{
		/// <summary>The stored tree, or null when nothing is stored.</summary>
		JToken Load(IMessageLog logger);

		void Store(JToken objectTree, IMessageLog logger);

		Task<JToken> LoadAsync(IMessageLog logger);

		Task StoreAsync(JToken objectTree, IMessageLog logger);

		/// <summary>A text that names the location for messages.</summary>
		string GetDescription();
	}
}
