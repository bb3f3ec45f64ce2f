// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.ClearPartKeepEntities (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>What clearing a part keeps below it.</summary>
	public enum ClearPartKeepEntities
	{
		Parts,
		Characteristics,
		RawData
	}
}
