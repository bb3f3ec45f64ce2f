// Stand-in for PiWeb's DataService.Rest.CatalogEntryComparer (outside code), written from its callers in src/.
namespace DataService.Rest
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Compares catalogue entries by key and by the keys and values of their attributes.</summary>
	public class CatalogEntryComparer : IEqualityComparer<CatalogEntry>
	{
		public static readonly CatalogEntryComparer Default = new CatalogEntryComparer();

		public bool Equals(CatalogEntry x, CatalogEntry y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null || x.Key != y.Key)
				return false;
			return Sorted(x).SequenceEqual(Sorted(y));
		}

		public int GetHashCode(CatalogEntry entry)
		{
			return entry?.Key.GetHashCode() ?? 0;
		}

		private static IEnumerable<Tuple<ushort, string>> Sorted(CatalogEntry entry)
		{
			return entry.Attributes.Where(a => a != null).Select(a => Tuple.Create(a.Key, a.Value ?? "")).OrderBy(a => a.Item1);
		}
	}
}
