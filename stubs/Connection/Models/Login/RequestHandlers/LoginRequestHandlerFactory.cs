// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.LoginRequestHandlerFactory (outside code), written from its callers in src/.
// Plain stand-in: sign-in is not rebuilt; the handlers it makes do nothing.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers
{
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

	/// <summary>Makes the login request handlers a client passes to the server.</summary>
	public static class LoginRequestHandlerFactory
	{
		/// <summary>A handler for code that has no window to ask the user from: it offers no credentials.</summary>
		public static ILoginRequestHandler CreateWithoutContext()
		{
			return EmptyLoginRequestHandler.Instance;
		}
	}
}
