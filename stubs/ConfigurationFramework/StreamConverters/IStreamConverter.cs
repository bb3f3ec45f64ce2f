// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters.IStreamConverter (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters
{
	using System.IO;
	using Newtonsoft.Json.Linq;
	using Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog;

	/// <summary>Turns a configuration tree into bytes and back.</summary>
	public interface IStreamConverter
	{
		/// <summary>The tree read from <paramref name="stream"/>; null for an empty stream.</summary>
		JToken Read(Stream stream, IMessageLog logger);

		/// <summary>Writes <paramref name="objectTree"/> to <paramref name="stream"/>, leaving it open.</summary>
		void Write(Stream stream, JToken objectTree, IMessageLog logger);
	}
}
