// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Entity (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>The kinds of entity whose attributes the configuration defines.</summary>
	public enum Entity
	{
		Part,
		Characteristic
	}
}
