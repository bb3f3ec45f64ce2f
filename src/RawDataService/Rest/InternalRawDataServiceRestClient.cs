namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawDataService.Rest
{
	#region using

	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

	#endregion

	/// <summary>
	/// The <see cref="IInternalRawDataServiceRestClient"/> on a <see cref="RawDataServiceRestClient"/>.
	/// </summary>
	public class InternalRawDataServiceRestClient : IInternalRawDataServiceRestClient
	{
		private readonly RawDataServiceRestClient _Client;

		public InternalRawDataServiceRestClient(RawDataServiceRestClient client)
		{
			_Client = client ?? throw new ArgumentNullException(nameof(client));
		}

		public Task<RawDataInformation[]> Fetch(RawDataQuery query, FilterCondition filter, CancellationToken cancellationToken = default)
		{
			return _Client.ListRawData(query.Targets, filter, cancellationToken);
		}

		public Task<RawDataInformation[]> ListRawDataForParts(Guid[] partUuids, CancellationToken cancellationToken = default)
		{
			return _Client.ListRawDataForParts(partUuids, null, cancellationToken);
		}

		public Task<byte[]> GetRawData(RawDataInformation info, CancellationToken cancellationToken = default)
		{
			return _Client.GetRawData(info, cancellationToken);
		}

		public Task<byte[]> GetRawDataForPart(Guid partUuid, int key, CancellationToken cancellationToken = default)
		{
			return _Client.GetRawDataForPart(partUuid, key, cancellationToken);
		}

		public async Task<IEnumerable<RawData.RawData>> GetRawDataBulk(RawDataInformation[] infos, CancellationToken cancellationToken = default)
		{
			var result = new List<RawData.RawData>(infos.Length);
			foreach (var info in infos)
			{
				result.Add(new RawData.RawData(info, await _Client.GetRawData(info, cancellationToken).ConfigureAwait(false)));
			}
			return result;
		}

		public Task<byte[]> GetRawDataThumbnail(RawDataTargetEntity target, int key, CancellationToken cancellationToken = default)
		{
			return _Client.GetRawDataThumbnail(target, key, cancellationToken);
		}

		public Task CreateRawData(RawDataInformation info, byte[] data, CancellationToken cancellationToken = default)
		{
			return _Client.CreateRawData(info, data, cancellationToken);
		}

		public Task UpdateRawData(RawDataInformation info, byte[] data, CancellationToken cancellationToken = default)
		{
			return _Client.UpdateRawData(info, data, cancellationToken);
		}

		public Task DeleteRawData(RawDataInformation info, CancellationToken cancellationToken = default)
		{
			return _Client.DeleteRawData(info, cancellationToken);
		}
	}
}
