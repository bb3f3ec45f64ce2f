// Stand-in for PiWeb's implementation of QdbInterfaces.IQualityDatabase (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	using QdbInterfaces;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Server;

	/// <summary>The data service and raw data service clients of one server; disposing it closes both.</summary>
	public sealed class QualityDatabase : IQualityDatabase
	{
		internal QualityDatabase(InMemoryServer server)
		{
			DataServiceRest = new DataServiceRestClient(server);
			RawDataServiceRest = new RawDataServiceRestClient(server);
		}

		public DataServiceRestClient DataServiceRest { get; }

		public RawDataServiceRestClient RawDataServiceRest { get; }

		public void Dispose()
		{
			DataServiceRest.Dispose();
			RawDataServiceRest.Dispose();
		}
	}
}
