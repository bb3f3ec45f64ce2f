// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawDataEntity (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	/// <summary>The kinds of entity raw data can be attached to.</summary>
	public enum RawDataEntity
	{
		Part,
		Characteristic,
		Measurement,
		Value
	}
}
