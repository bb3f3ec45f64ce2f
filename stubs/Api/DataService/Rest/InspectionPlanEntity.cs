// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.InspectionPlanEntity (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>The kind of an inspection plan entity or path element.</summary>
	public enum InspectionPlanEntity
	{
		Part,
		Characteristic,
		Measurement
	}
}
