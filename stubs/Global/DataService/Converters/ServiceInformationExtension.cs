// Stand-in for PiWeb's DataService.Converters.ServiceInformationExtension (outside code), written from its callers in src/.
namespace DataService.Converters
{
	using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Converts the server's information between its REST and XML forms.</summary>
	public static class ServiceInformationExtension
	{
		public static Soap.ServiceInformation ToSoap(this Rest.ServiceInformation information)
		{
			if (information == null)
				return null;
			return new Soap.ServiceInformation
			{
				Version = information.Version,
				WsdlVersion = information.WsdlVersion,
				SecurityEnabled = information.SecurityEnabled,
				Edition = information.Edition
			};
		}

		public static Rest.ServiceInformation ToRest(this Soap.ServiceInformation information)
		{
			if (information == null)
				return null;
			return new Rest.ServiceInformation
			{
				Version = information.Version,
				WsdlVersion = information.WsdlVersion,
				SecurityEnabled = information.SecurityEnabled,
				Edition = information.Edition
			};
		}
	}
}
