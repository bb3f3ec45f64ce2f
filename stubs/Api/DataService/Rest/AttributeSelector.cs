// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.AttributeSelector (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>Whether a query returns all attributes of the entities or none.</summary>
	public enum AllAttributeSelection
	{
		False,
		True
	}

	/// <summary>Tells a query which attributes of the entities to return.</summary>
	public class AttributeSelector
	{
		public AttributeSelector(AllAttributeSelection allAttributes)
		{
			AllAttributes = allAttributes;
		}

		public AllAttributeSelection AllAttributes { get; }
	}
}
