// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Connection.Models.ClientAuthenticationMode (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	/// <summary>How a client signs in to the server.</summary>
	public enum ClientAuthenticationMode
	{
		/// <summary>With a user name and password.</summary>
		Basic,

		/// <summary>With the Windows account of the user running the PiWeb program.</summary>
		PiWebIntegration
	}
}
