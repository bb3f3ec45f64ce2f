// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Serialization.Xml.Deserializer (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	using System;
	using System.IO;
	using System.Xml;

	/// <summary>Reads XML documents written by <see cref="Serializer"/> (or by hand).</summary>
	public static class Deserializer
	{
		/// <summary>The document element of the XML in <paramref name="stream"/>.</summary>
		public static IReadableNode CreateXmlStreamDeserializer(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			var document = new XmlDocument();
			document.Load(stream);
			var root = document.DocumentElement;
			var version = root.HasAttribute(Serializer.VersionAttributeName) && Version.TryParse(root.GetAttribute(Serializer.VersionAttributeName), out var parsed)
				? parsed
				: new Version(0, 0);
			return new XmlReadableNode(root, version);
		}
	}
}
