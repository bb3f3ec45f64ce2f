// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Connection.Models.QualityDatabaseFactory (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using QdbInterfaces;
	using Zenlelio.WELVIREL.PiWeb.Server;

	/// <summary>
	/// Hands out clients of the in-memory server chosen by <see cref="DatabaseConnection.DatabaseUrl"/>: every client
	/// of the same url in this process works on the same data.
	/// </summary>
	public class QualityDatabaseFactory : IQualityDatabaseFactory
	{
		public IQualityDatabase CreateQualityDatabase(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			if (string.IsNullOrEmpty(connection.DatabaseUrl))
				throw new ArgumentException("The connection has no database url.", nameof(connection));

			return new QualityDatabase(InMemoryServer.Get(connection.DatabaseUrl));
		}
	}
}
