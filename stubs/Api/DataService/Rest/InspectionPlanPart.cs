// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.InspectionPlanPart (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;

	/// <summary>A part as the server sends and receives it.</summary>
	[Serializable]
	public class InspectionPlanPart : InspectionPlanBase
	{
		/// <summary>When a characteristic below this part last changed.</summary>
		public DateTime CharChangeDate { get; set; }

		/// <summary>The older versions of this part, if they were asked for.</summary>
		public InspectionPlanBase[] History { get; set; }
	}
}
