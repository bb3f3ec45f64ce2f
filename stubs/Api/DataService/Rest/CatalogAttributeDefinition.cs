// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.CatalogAttributeDefinition (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;

	/// <summary>The definition of an attribute whose values are the keys of entries of a catalogue.</summary>
	[Serializable]
	public class CatalogAttributeDefinition : AbstractAttributeDefinition
	{
		/// <summary>The uuid of the catalogue.</summary>
		public Guid Catalog { get; set; }
	}
}
