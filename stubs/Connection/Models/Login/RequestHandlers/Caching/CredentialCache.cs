// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching.CredentialCache (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching
{
	using System;
	using System.Collections.Generic;

	/// <summary>The user names that signed in, per server and way of signing in, for this process.</summary>
	public sealed class CredentialCache
	{
		private readonly Dictionary<string, string> _Usernames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly object _Lock = new object();

		public static CredentialCache Default { get; } = new CredentialCache();

		/// <summary>Remembers the user who signed in to <paramref name="serverUri"/>.</summary>
		public void Add(Uri serverUri, ClientAuthenticationMode mode, string username)
		{
			lock (_Lock)
				_Usernames[GetKey(serverUri, mode)] = username;
		}

		/// <summary>The user who signed in to <paramref name="serverUri"/> this way, or null.</summary>
		public string GetUsername(Uri serverUri, ClientAuthenticationMode mode)
		{
			lock (_Lock)
				return _Usernames.TryGetValue(GetKey(serverUri, mode), out var username) ? username : null;
		}

		private static string GetKey(Uri serverUri, ClientAuthenticationMode mode)
		{
			if (serverUri == null)
				throw new ArgumentNullException(nameof(serverUri));
			return mode + "|" + serverUri.GetLeftPart(UriPartial.Path).TrimEnd('/');
		}
	}
}
