// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Serialization.Xml.IReadableNode (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	using System;
	using System.Collections.Generic;

	/// <summary>A node of a tree written by an <see cref="IWritableNode"/>.</summary>
	public interface IReadableNode
	{
		string Name { get; }

		/// <summary>The version of the writer of the document.</summary>
		Version Version { get; }

		/// <summary>The child nodes.</summary>
		IEnumerable<IReadableNode> ReadNodes();

		/// <summary>The child nodes of the given name.</summary>
		IEnumerable<IReadableNode> ReadNodes(string name);

		string ReadStringElement();

		bool ReadBooleanElement();

		Guid ReadGuidElement();

		DateTime ReadDateTimeElement();

		double ReadDoubleElement();

		T ReadEnumElement<T>() where T : struct;

		/// <summary>The attribute's value, or null.</summary>
		string ReadStringAttribute(string name);

		int ReadIntegerAttribute(string name);

		/// <summary>The raw data stored in this node, or null.</summary>
		SerializedRawDataEntry ReadRawData();

		/// <summary>Reads the raw data stored in this node with <paramref name="read"/>.</summary>
		T ReadRawData<T>(Func<SerializedRawDataEntry, T> read);

		/// <summary>Hands every child node to <paramref name="target"/>.</summary>
		void Deserialize(ISerializable target);
	}
}
