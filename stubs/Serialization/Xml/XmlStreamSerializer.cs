// Stand-in for PiWeb's XML stream writer of Zenlelio.WELVIREL.PiWeb.Serialization.Xml (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.IO.Compression;
	using System.Text;
	using System.Xml;

	/// <summary>
	/// Builds an XML document in memory and writes it to the stream on <see cref="Dispose"/>. Nodes are elements, values are
	/// child elements with text, raw data is base64 text. When the caller wrote exactly one node at the top level, and did so with
	/// <see cref="PushNode"/>, that node is the document element; otherwise the top-level nodes go into a "Document" element.
	/// The document element carries the writer's version. <see cref="Deserializer"/> returns the document element.
	/// </summary>
	public sealed class XmlStreamSerializer : IWritableNode, IDisposable
	{
		private readonly Stream _Stream;
		private readonly XmlDocument _Document = new XmlDocument();
		private readonly XmlElement _Container;
		private readonly Stack<XmlElement> _Path = new Stack<XmlElement>();
		private int _TopLevelWrites;
		private bool _SinglePushedTopLevelNode;
		private bool _Disposed;

		public XmlStreamSerializer(Stream stream)
		{
			_Stream = stream ?? throw new ArgumentNullException(nameof(stream));
			_Container = _Document.CreateElement(Serializer.DocumentElementName);
			_Path.Push(_Container);
		}

		private XmlElement Current => _Path.Peek();

		public void PushNode(string name)
		{
			var element = _Document.CreateElement(XmlConvert.EncodeLocalName(name));
			Append(element, true);
			_Path.Push(element);
		}

		public void PopNode()
		{
			if (_Path.Count == 1)
			{
				throw new InvalidOperationException("PopNode without a matching PushNode.");
			}

			_Path.Pop();
		}

		public void WriteStringElement(string name, string value)
		{
			var element = _Document.CreateElement(XmlConvert.EncodeLocalName(name));
			element.InnerText = value ?? "";
			Append(element, false);
		}

		public void WriteBooleanElement(string name, bool value)
		{
			WriteStringElement(name, XmlConvert.ToString(value));
		}

		public void WriteGuidElement(string name, Guid value)
		{
			WriteStringElement(name, value.ToString("D"));
		}

		public void WriteDateTimeElement(string name, DateTime value)
		{
			WriteStringElement(name, XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind));
		}

		public void WriteEnumElement(string name, Enum value)
		{
			WriteStringElement(name, value?.ToString());
		}

		public void WriteStringAttribute(string name, string value)
		{
			CountTopLevelWrite(false);
			Current.SetAttribute(XmlConvert.EncodeLocalName(name), value ?? "");
		}

		public void WriteIntegerAttribute(string name, int value)
		{
			WriteStringAttribute(name, value.ToString(CultureInfo.InvariantCulture));
		}

		public void WriteString(string value)
		{
			CountTopLevelWrite(false);
			Current.AppendChild(_Document.CreateTextNode(value ?? ""));
		}

		public void WriteRawData<T>(T data, string name, bool compress, Action<Stream, T> write)
		{
			if (write == null)
			{
				throw new ArgumentNullException(nameof(write));
			}

			byte[] bytes;
			using (var memoryStream = new MemoryStream())
			{
				write(memoryStream, data);
				bytes = memoryStream.ToArray();
			}

			if (compress)
			{
				using (var compressed = new MemoryStream())
				{
					using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
					{
						gzip.Write(bytes, 0, bytes.Length);
					}

					bytes = compressed.ToArray();
				}
			}

			WriteRawData(name, bytes, compress);
		}

		public void WriteRawData(string name, byte[] data)
		{
			WriteRawData(name, data ?? throw new ArgumentNullException(nameof(data)), false);
		}

		private void WriteRawData(string name, byte[] data, bool compressed)
		{
			var element = _Document.CreateElement(Serializer.RawDataElementName);
			element.SetAttribute(Serializer.RawDataNameAttributeName, name ?? "");
			if (compressed)
			{
				element.SetAttribute(Serializer.RawDataCompressedAttributeName, XmlConvert.ToString(true));
			}

			element.InnerText = Convert.ToBase64String(data);
			Append(element, false);
		}

		private void Append(XmlElement element, bool pushed)
		{
			CountTopLevelWrite(pushed);
			Current.AppendChild(element);
		}

		private void CountTopLevelWrite(bool pushed)
		{
			if (_Path.Count == 1)
			{
				_TopLevelWrites++;
				_SinglePushedTopLevelNode = pushed && _TopLevelWrites == 1;
			}
		}

		/// <summary>Writes the document to the stream.</summary>
		public void Dispose()
		{
			if (_Disposed)
			{
				return;
			}

			_Disposed = true;
			var root = _SinglePushedTopLevelNode ? (XmlElement)_Container.FirstChild : _Container;
			root.SetAttribute(Serializer.VersionAttributeName, typeof(XmlStreamSerializer).Assembly.GetName().Version.ToString());
			_Document.AppendChild(root);

			var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
			using (var writer = XmlWriter.Create(_Stream, settings))
			{
				_Document.Save(writer);
			}
		}
	}
}
