// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.AttributeType (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>The value type of a simple attribute definition.</summary>
	public enum AttributeType
	{
		AlphaNumeric,
		Integer,
		Float,
		DateTime
	}
}
