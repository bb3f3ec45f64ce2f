// Stand-in for PiWeb's RawDataService.Rest.IInternalRawDataServiceRestClient (outside code), written from its callers in src/.
namespace RawDataService.Rest
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

	/// <summary>
	/// The calls of the raw data service that the inspection plan uses.
	/// </summary>
	public interface IInternalRawDataServiceRestClient
	{
		/// <summary>
		/// Lists the raw data of the query's targets, optionally restricted by a filter.
		/// </summary>
		Task<RawDataInformation[]> Fetch(RawDataQuery query, FilterCondition filter, CancellationToken cancellationToken = default);

		Task<RawDataInformation[]> ListRawDataForParts(Guid[] partUuids, CancellationToken cancellationToken = default);

		Task<byte[]> GetRawData(RawDataInformation info, CancellationToken cancellationToken = default);

		Task<byte[]> GetRawDataForPart(Guid partUuid, int key, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the data of several raw data entries at once.
		/// </summary>
		Task<IEnumerable<RawData>> GetRawDataBulk(RawDataInformation[] infos, CancellationToken cancellationToken = default);

		Task<byte[]> GetRawDataThumbnail(RawDataTargetEntity target, int key, CancellationToken cancellationToken = default);

		Task CreateRawData(RawDataInformation info, byte[] data, CancellationToken cancellationToken = default);

		Task UpdateRawData(RawDataInformation info, byte[] data, CancellationToken cancellationToken = default);

		Task DeleteRawData(RawDataInformation info, CancellationToken cancellationToken = default);
	}
}
