// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.ServiceInformation (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;

	/// <summary>What the server tells about itself.</summary>
	[Serializable]
	public class ServiceInformation
	{
		public string Version { get; set; }

		public string WsdlVersion { get; set; }

		public bool SecurityEnabled { get; set; }

		public string Edition { get; set; }
	}
}
