// Stand-in for PiWeb's DataService.Converters.AttributeExtension (outside code), written from its callers in src/.
namespace DataService.Converters
{
	using System.Linq;
	using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Converts attributes between their REST and XML forms.</summary>
	public static class AttributeExtension
	{
		public static Soap.Attribute[] ToSoap(this Rest.Attribute[] attributes)
		{
			return attributes?.Where(a => a != null).Select(a => new Soap.Attribute { Key = a.Key, Value = a.Value }).ToArray();
		}

		public static Rest.Attribute[] ToRest(this Soap.Attribute[] attributes)
		{
			return attributes?.Where(a => a != null).Select(a => new Rest.Attribute(a.Key, a.Value)).ToArray();
		}
	}
}
