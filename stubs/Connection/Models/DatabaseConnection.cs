// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Connection.Models.DatabaseConnection (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>
	/// The address of a quality database server and how to use it: the url that picks the server, a display name,
	/// the part the user works below (null for the whole plan) and how the client signs in.
	/// </summary>
	public class DatabaseConnection
	{
		public DatabaseConnection()
		{
		}

		public DatabaseConnection(string databaseUrl, string name = null, PathInformation rootPart = null)
		{
			DatabaseUrl = databaseUrl;
			Name = name;
			RootPart = rootPart;
		}

		public string DatabaseUrl { get; set; }

		public string Name { get; set; }

		public PathInformation RootPart { get; set; }

		public ClientAuthenticationMode ClientAuthenticationMode { get; set; }

		public override string ToString()
		{
			return string.IsNullOrEmpty(Name) ? DatabaseUrl : Name + " (" + DatabaseUrl + ")";
		}
	}
}
