// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters.TextJsonStreamConverter (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters
{
	using System;
	using System.IO;
	using System.Text;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions;
	using Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog;

	/// <summary>Stores a configuration tree as indented JSON text in UTF-8.</summary>
	public class TextJsonStreamConverter : IStreamConverter
	{
		public JToken Read(Stream stream, IMessageLog logger)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
			{
				var text = reader.ReadToEnd();
				if (string.IsNullOrWhiteSpace(text))
				{
					return null;
				}

				try
				{
					return JToken.Parse(text);
				}
				catch (JsonException ex)
				{
					throw new ConfigException("The configuration is not valid JSON: " + ex.Message, ex);
				}
			}
		}

		public void Write(Stream stream, JToken objectTree, IMessageLog logger)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
			{
				writer.Write((objectTree ?? JValue.CreateNull()).ToString(Formatting.Indented));
			}
		}
	}
}
