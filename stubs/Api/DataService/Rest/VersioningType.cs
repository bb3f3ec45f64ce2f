// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.VersioningType (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>How the server keeps older versions of the inspection plan.</summary>
	public enum VersioningType
	{
		/// <summary>No versions are kept.</summary>
		None = 0,

		/// <summary>Same as <see cref="None"/>.</summary>
		Off = None,

		/// <summary>The server keeps every older version of an entity.</summary>
		Server = 1
	}
}
