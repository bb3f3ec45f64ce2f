// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Connection.Models.IQualityDatabaseFactory (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using QdbInterfaces;

	/// <summary>Creates the REST clients of the server a connection names.</summary>
	public interface IQualityDatabaseFactory
	{
		IQualityDatabase CreateQualityDatabase(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null);
	}
}
