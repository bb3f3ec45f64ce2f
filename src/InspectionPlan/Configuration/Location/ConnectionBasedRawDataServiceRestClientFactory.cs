/*
 * Supplies the raw-data REST client of a quality database that is built from one database
 * connection and login handler. The database is created on the first request for a client, at most
 * once even under concurrent calls, and every later request reuses it. Dispose releases the
 * database only if it was ever created.
 */
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using RawDataService.Rest;
using System;
using System.Threading;
using QdbInterfaces;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location
{
	public class ConnectionBasedRawDataServiceRestClientFactory : IRawDataServiceRestClientFactory, IDisposable
	{
		private readonly DatabaseConnection _Connection;
		private readonly IQualityDatabaseFactory _QdbFactory;
		private readonly ILoginRequestHandler _LoginRequestHandler;
		/// <summary>
		/// Not readonly because Dispose sets it to null; ExecutionAndPublication means concurrent
		/// first callers run CreateQualityDatabase only once and all see the same instance.
		/// </summary>
		private Lazy<IQualityDatabase> _QualityDatabase;
		
		public ConnectionBasedRawDataServiceRestClientFactory(DatabaseConnection connection, IQualityDatabaseFactory qdbFactory, ILoginRequestHandler loginRequestHandler)
		{
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_QdbFactory = qdbFactory ?? throw new ArgumentNullException(nameof(qdbFactory));
			_LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException(nameof(loginRequestHandler));
			_QualityDatabase = new Lazy<IQualityDatabase>(CreateQualityDatabase, LazyThreadSafetyMode.ExecutionAndPublication);
		}
		
		public IInternalRawDataServiceRestClient GetRawDataServiceRestClient()
		{
			// The first call builds the quality database through CreateQualityDatabase. After
			// Dispose the field is null, so calling this throws a NullReferenceException.
			return _QualityDatabase.Value.RawDataServiceRest;
		}

		private IQualityDatabase CreateQualityDatabase()
		{
			return _QdbFactory.CreateQualityDatabase(_Connection, _LoginRequestHandler);
		}

		public void Dispose()
		{
			// Checking IsValueCreated keeps Dispose from creating a database only to dispose it.
			if (_QualityDatabase?.IsValueCreated == true) _QualityDatabase.Value.Dispose();
			_QualityDatabase = null;
		}
	}
}
