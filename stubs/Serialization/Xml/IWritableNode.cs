// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Serialization.Xml.IWritableNode (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	using System;
	using System.IO;

	/// <summary>Writes a tree of named nodes; every write goes to the current node.</summary>
	public interface IWritableNode
	{
		/// <summary>Adds a child node and makes it the current node.</summary>
		void PushNode(string name);

		/// <summary>Makes the parent of the current node current again.</summary>
		void PopNode();

		void WriteStringElement(string name, string value);

		void WriteBooleanElement(string name, bool value);

		void WriteGuidElement(string name, Guid value);

		void WriteDateTimeElement(string name, DateTime value);

		/// <summary>Writes the name of the enum value.</summary>
		void WriteEnumElement(string name, Enum value);

		void WriteStringAttribute(string name, string value);

		void WriteIntegerAttribute(string name, int value);

		/// <summary>Writes text into the current node.</summary>
		void WriteString(string value);

		/// <summary>Stores the bytes <paramref name="write"/> produces for <paramref name="data"/> in the current node.</summary>
		void WriteRawData<T>(T data, string name, bool compress, Action<Stream, T> write);

		/// <summary>Stores the bytes in the current node.</summary>
		void WriteRawData(string name, byte[] data);
	}
}
