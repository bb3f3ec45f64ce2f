// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Attributes.IAttributeValueProvider (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Attributes
{
	/// <summary>Gives the attribute values of one characteristic to the limit calculations.</summary>
	public interface IAttributeValueProvider
	{
		/// <summary>The value of the attribute, or null.</summary>
		object GetAttributeValue(ushort attributeKey);

		/// <summary>The value of a column of the catalogue entry the attribute holds, or null.</summary>
		object GetCatalogEntryAttributeValue(ushort attributeKey, ushort catalogColumnKey);
	}
}
