// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.EmptyLoginRequestHandler (outside code), written from its callers in src/.
// Plain stand-in: sign-in is not rebuilt; this handler never asks for anything.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login
{
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

	/// <summary>A login request handler that offers no credentials.</summary>
	public sealed class EmptyLoginRequestHandler : ILoginRequestHandler
	{
		public static readonly EmptyLoginRequestHandler Instance = new EmptyLoginRequestHandler();

		private EmptyLoginRequestHandler()
		{
		}
	}
}
