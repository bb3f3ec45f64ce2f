// Stand-in for PiWeb's DataService.Soap.Catalog (outside code), written from its callers in src/.
namespace DataService.Soap
{
	using System;

	/// <summary>The XML form of a catalogue.</summary>
	public class Catalog
	{
		public Guid Uuid { get; set; }

		public string Name { get; set; }

		public ushort[] ValidAttributes { get; set; }

		public CatalogEntry[] CatalogEntries { get; set; }
	}
}
