// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ISerializable (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	/// <summary>An object that writes itself into a node and reads itself back one child node at a time.</summary>
	public interface ISerializable
	{
		void Serialize(IWritableNode node);

		/// <summary>Reads one child node; returns false when the node is not one of the object's.</summary>
		bool Deserialize(IReadableNode node);
	}
}
