// Stand-in for PiWeb's DataService.Converters.CatalogExtension (outside code), written from its callers in src/.
namespace DataService.Converters
{
	using System.Collections.Generic;
	using System.Linq;
	using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Converts catalogues between their REST and XML forms.</summary>
	public static class CatalogExtension
	{
		public static Soap.Catalog ToSoap(this Rest.Catalog catalog)
		{
			if (catalog == null)
				return null;
			return new Soap.Catalog
			{
				Uuid = catalog.Uuid,
				Name = catalog.Name,
				ValidAttributes = catalog.ValidAttributes.ToArray(),
				CatalogEntries = catalog.CatalogEntries.Select(e => e.ToSoap()).ToArray()
			};
		}

		public static IEnumerable<Soap.Catalog> ToSoap(this Rest.CatalogCollection catalogs)
		{
			return (catalogs ?? new Rest.CatalogCollection()).Select(c => c.ToSoap());
		}

		public static Rest.Catalog ToRest(this Soap.Catalog catalog)
		{
			if (catalog == null)
				return null;
			return new Rest.Catalog
			{
				Uuid = catalog.Uuid,
				Name = catalog.Name,
				ValidAttributes = catalog.ValidAttributes,
				CatalogEntries = catalog.CatalogEntries?.Select(e => e.ToRest()).ToArray()
			};
		}
	}
}
