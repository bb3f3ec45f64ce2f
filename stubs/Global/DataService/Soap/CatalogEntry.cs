// Stand-in for PiWeb's DataService.Soap.CatalogEntry (outside code), written from its callers in src/.
namespace DataService.Soap
{
	/// <summary>The XML form of a catalogue entry.</summary>
	public class CatalogEntry
	{
		public short Key { get; set; }

		public Attribute[] Attributes { get; set; }
	}
}
