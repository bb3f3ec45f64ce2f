// Stand-in for PiWeb's DataService.Soap.ServiceInformation (outside code), written from its callers in src/.
namespace DataService.Soap
{
	/// <summary>The XML form of the server's information about itself.</summary>
	public class ServiceInformation
	{
		public string Version { get; set; }

		public string WsdlVersion { get; set; }

		public bool SecurityEnabled { get; set; }

		public string Edition { get; set; }
	}
}
