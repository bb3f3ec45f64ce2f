// Stand-in for PiWeb's XML node reader of Zenlelio.WELVIREL.PiWeb.Serialization.Xml (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Xml;

	/// <summary>An <see cref="IReadableNode"/> over an element of a document written by <see cref="XmlStreamSerializer"/>.</summary>
	public sealed class XmlReadableNode : IReadableNode
	{
		private readonly XmlElement _Element;

		public XmlReadableNode(XmlElement element, Version version)
		{
			_Element = element ?? throw new ArgumentNullException(nameof(element));
			Version = version;
		}

		public string Name => XmlConvert.DecodeName(_Element.LocalName);

		public Version Version { get; }

		public IEnumerable<IReadableNode> ReadNodes()
		{
			return _Element.ChildNodes.OfType<XmlElement>()
				.Where(e => e.LocalName != Serializer.RawDataElementName)
				.Select(e => (IReadableNode)new XmlReadableNode(e, Version))
				.ToList();
		}

		public IEnumerable<IReadableNode> ReadNodes(string name)
		{
			return ReadNodes().Where(n => n.Name == name).ToList();
		}

		public string ReadStringElement()
		{
			return _Element.InnerText;
		}

		public bool ReadBooleanElement()
		{
			var text = ReadStringElement().Trim();
			return bool.TryParse(text, out var value) ? value : XmlConvert.ToBoolean(text);
		}

		public Guid ReadGuidElement()
		{
			return Guid.Parse(ReadStringElement().Trim());
		}

		public DateTime ReadDateTimeElement()
		{
			return XmlConvert.ToDateTime(ReadStringElement().Trim(), XmlDateTimeSerializationMode.RoundtripKind);
		}

		public double ReadDoubleElement()
		{
			return double.Parse(ReadStringElement().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public T ReadEnumElement<T>() where T : struct
		{
			return (T)Enum.Parse(typeof(T), ReadStringElement().Trim(), true);
		}

		public string ReadStringAttribute(string name)
		{
			var encoded = XmlConvert.EncodeLocalName(name);
			return _Element.HasAttribute(encoded) ? _Element.GetAttribute(encoded) : null;
		}

		public int ReadIntegerAttribute(string name)
		{
			var value = ReadStringAttribute(name) ?? throw new FormatException($"Node '{Name}' has no attribute '{name}'.");
			return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public SerializedRawDataEntry ReadRawData()
		{
			var element = _Element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == Serializer.RawDataElementName);
			if (element == null)
			{
				return null;
			}

			var bytes = Convert.FromBase64String(element.InnerText);
			if (element.GetAttribute(Serializer.RawDataCompressedAttributeName) == XmlConvert.ToString(true))
			{
				using (var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
				using (var output = new MemoryStream())
				{
					input.CopyTo(output);
					bytes = output.ToArray();
				}
			}

			return new SerializedRawDataEntry(bytes);
		}

		public T ReadRawData<T>(Func<SerializedRawDataEntry, T> read)
		{
			if (read == null)
			{
				throw new ArgumentNullException(nameof(read));
			}

			var entry = ReadRawData() ?? throw new InvalidOperationException($"Node '{Name}' holds no raw data.");
			return read(entry);
		}

		public void Deserialize(ISerializable target)
		{
			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}

			foreach (var node in ReadNodes())
			{
				target.Deserialize(node);
			}
		}
	}
}
