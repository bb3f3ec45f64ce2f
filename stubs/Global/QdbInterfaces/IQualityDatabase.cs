// Stand-in for PiWeb's QdbInterfaces.IQualityDatabase (outside code), written from its callers in src/.
namespace QdbInterfaces
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

	/// <summary>The REST clients of one quality database server.</summary>
	public interface IQualityDatabase : IDisposable
	{
		DataServiceRestClient DataServiceRest { get; }

		RawDataServiceRestClient RawDataServiceRest { get; }
	}
}
