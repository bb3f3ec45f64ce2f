// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Catalog (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;
	using System.Linq;

	/// <summary>A catalogue: the attribute keys its entries have and the entries themselves.</summary>
	[Serializable]
	public class Catalog : SimpleCatalog
	{
		private ushort[] _ValidAttributes = new ushort[0];
		private CatalogEntry[] _CatalogEntries = new CatalogEntry[0];

		public ushort[] ValidAttributes
		{
			get => _ValidAttributes;
			set => _ValidAttributes = value ?? new ushort[0];
		}

		public CatalogEntry[] CatalogEntries
		{
			get => _CatalogEntries;
			set => _CatalogEntries = value ?? new CatalogEntry[0];
		}

		/// <summary>The entry with the given key, or null.</summary>
		public CatalogEntry this[short key] => _CatalogEntries.FirstOrDefault(e => e != null && e.Key == key);

		public override string ToString()
		{
			return Name ?? Uuid.ToString();
		}
	}
}
