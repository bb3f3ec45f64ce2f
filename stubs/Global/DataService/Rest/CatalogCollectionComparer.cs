// Stand-in for PiWeb's DataService.Rest.CatalogCollectionComparer (outside code), written from its callers in src/.
namespace DataService.Rest
{
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Compares two sets of catalogues: the same uuids, names, valid attributes and entries.</summary>
	public class CatalogCollectionComparer : IEqualityComparer<CatalogCollection>
	{
		public static readonly CatalogCollectionComparer Default = new CatalogCollectionComparer();

		public bool Equals(CatalogCollection x, CatalogCollection y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null || x.Count != y.Count)
				return false;
			return x.All(catalog => AreEqual(catalog, y[catalog.Uuid]));
		}

		public int GetHashCode(CatalogCollection catalogs)
		{
			return catalogs?.Count ?? 0;
		}

		private static bool AreEqual(Catalog x, Catalog y)
		{
			if (y == null || x.Name != y.Name || !x.ValidAttributes.OrderBy(k => k).SequenceEqual(y.ValidAttributes.OrderBy(k => k)))
				return false;
			if (x.CatalogEntries.Length != y.CatalogEntries.Length)
				return false;
			return x.CatalogEntries.All(entry => CatalogEntryComparer.Default.Equals(entry, y[entry.Key]));
		}
	}
}
