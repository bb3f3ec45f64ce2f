// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Serialization.Xml.Serializer (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	using System.IO;

	/// <summary>Creates writers of XML documents.</summary>
	public static class Serializer
	{
		internal const string DocumentElementName = "Document";
		internal const string VersionAttributeName = "Version";
		internal const string RawDataElementName = "SerializedRawData";
		internal const string RawDataNameAttributeName = "Name";
		internal const string RawDataCompressedAttributeName = "Compressed";

		/// <summary>
		/// A writer whose document is written to <paramref name="stream"/> when it is disposed (the stream stays open).
		/// See <see cref="XmlStreamSerializer"/> for the document's shape.
		/// </summary>
		public static XmlStreamSerializer CreateXmlStreamSerializer(Stream stream)
		{
			return new XmlStreamSerializer(stream);
		}
	}
}
