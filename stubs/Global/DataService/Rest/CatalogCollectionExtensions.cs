// Stand-in for PiWeb's DataService.Rest.CatalogCollectionExtensions (outside code), written from its callers in src/.
namespace DataService.Rest
{
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Finds the catalogue behind a catalogue attribute.</summary>
	public static class CatalogCollectionExtensions
	{
		/// <summary>The catalogue that the attribute <paramref name="key"/> takes its values from, or null if it is no catalogue attribute.</summary>
		public static Catalog GetCatalogue(this CatalogCollection catalogs, ushort key, Configuration configuration)
		{
			if (catalogs == null || !(configuration?.GetDefinition(key) is CatalogAttributeDefinition definition))
				return null;
			return catalogs[definition.Catalog];
		}
	}
}
