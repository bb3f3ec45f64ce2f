// Stand-in for PiWeb's DataService.Converters.CatalogEntryExtension (outside code), written from its callers in src/.
namespace DataService.Converters
{
	using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Converts catalogue entries between their REST and XML forms.</summary>
	public static class CatalogEntryExtension
	{
		public static Soap.CatalogEntry ToSoap(this Rest.CatalogEntry entry)
		{
			return entry == null ? null : new Soap.CatalogEntry { Key = entry.Key, Attributes = entry.Attributes.ToSoap() };
		}

		public static Rest.CatalogEntry ToRest(this Soap.CatalogEntry entry)
		{
			return entry == null ? null : new Rest.CatalogEntry { Key = entry.Key, Attributes = entry.Attributes.ToRest() };
		}
	}
}
