// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.CatalogCollection (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>The catalogues of a server, looked up by uuid, in the order they were given.</summary>
	[Serializable]
	public class CatalogCollection : IEnumerable<Catalog>
	{
		private readonly List<Catalog> _Catalogs = new List<Catalog>();
		private readonly Dictionary<Guid, Catalog> _CatalogsByUuid = new Dictionary<Guid, Catalog>();

		public CatalogCollection()
		{
		}

		public CatalogCollection(IEnumerable<Catalog> catalogs)
		{
			if (catalogs == null)
				return;
			foreach (var catalog in catalogs)
			{
				if (catalog == null)
					continue;
				if (_CatalogsByUuid.ContainsKey(catalog.Uuid))
					_Catalogs.Remove(_CatalogsByUuid[catalog.Uuid]);
				_Catalogs.Add(catalog);
				_CatalogsByUuid[catalog.Uuid] = catalog;
			}
		}

		public int Count => _Catalogs.Count;

		/// <summary>The catalogue with the given uuid, or null.</summary>
		public Catalog this[Guid uuid] => _CatalogsByUuid.TryGetValue(uuid, out var catalog) ? catalog : null;

		public IEnumerator<Catalog> GetEnumerator()
		{
			return _Catalogs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
