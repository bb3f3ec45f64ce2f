// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Serialization.Xml.SerializationHelper (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	using System;
	using System.Collections.Concurrent;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;

	/// <summary>Converts objects to and from XML with <see cref="XmlSerializer"/>.</summary>
	public static class SerializationHelper
	{
		private static readonly ConcurrentDictionary<Type, XmlSerializer> _Serializers = new ConcurrentDictionary<Type, XmlSerializer>();

		private static XmlSerializer GetSerializer(Type type)
		{
			return _Serializers.GetOrAdd(type, t => new XmlSerializer(t));
		}

		/// <summary>Writes <paramref name="value"/> as XML (UTF-8) to <paramref name="stream"/>.</summary>
		public static void WriteXML<T>(Stream stream, T value)
		{
			using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false }))
			{
				GetSerializer(typeof(T)).Serialize(writer, value);
			}
		}

		/// <summary><paramref name="value"/> as an XML string.</summary>
		public static string GetXML<T>(T value)
		{
			return ToXml(value, typeof(T));
		}

		/// <summary>Reads an object written by <see cref="WriteXML{T}"/> from <paramref name="stream"/>.</summary>
		public static T GetObject<T>(this Stream stream)
		{
			return (T)GetSerializer(typeof(T)).Deserialize(stream);
		}

		/// <summary>Reads an object from XML made by <see cref="GetXML{T}"/>.</summary>
		public static T GetObject<T>(string xml)
		{
			return (T)FromXml(xml, typeof(T));
		}

		/// <summary>A deep copy of <paramref name="value"/>: it is written to XML and read back as a new object.</summary>
		public static T XmlClone<T>(this T value)
		{
			return value == null ? default(T) : (T)FromXml(ToXml(value, value.GetType()), value.GetType());
		}

		private static string ToXml(object value, Type type)
		{
			var builder = new StringBuilder();
			using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				GetSerializer(type).Serialize(writer, value);
			}

			return builder.ToString();
		}

		private static object FromXml(string xml, Type type)
		{
			using (var reader = new StringReader(xml))
			{
				return GetSerializer(type).Deserialize(reader);
			}
		}
	}
}
