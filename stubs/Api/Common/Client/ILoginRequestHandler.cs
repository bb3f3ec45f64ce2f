// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.Common.Client.ILoginRequestHandler (outside code), written from its callers in src/.
// Plain stand-in: sign-in is not rebuilt, the in-memory server needs none, so a handler is only passed along.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	/// <summary>The callbacks a client would use to ask for credentials when the server requires a sign-in.</summary>
	public interface ILoginRequestHandler
	{
	}
}
