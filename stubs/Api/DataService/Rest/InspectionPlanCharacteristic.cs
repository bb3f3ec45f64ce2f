// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.InspectionPlanCharacteristic (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;

	/// <summary>A characteristic as the server sends and receives it.</summary>
	[Serializable]
	public class InspectionPlanCharacteristic : InspectionPlanBase
	{
		/// <summary>The older versions of this characteristic, if they were asked for.</summary>
		public InspectionPlanBase[] History { get; set; }
	}
}
