// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawDataServiceRestClient (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using global::RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions;
	using Zenlelio.WELVIREL.PiWeb.Server;

	/// <summary>
	/// The client of a server's raw data service: files attached to parts, characteristics, measurements and values.
	/// It works on the in-memory server of its url; what it returns are copies.
	/// </summary>
	public sealed class RawDataServiceRestClient : IInternalRawDataServiceRestClient, IDisposable
	{
		private readonly InMemoryServer _Server;
		private bool _Disposed;

		internal RawDataServiceRestClient(InMemoryServer server)
		{
			_Server = server ?? throw new ArgumentNullException(nameof(server));
		}

		/// <summary>The descriptions of the files of the query's targets that match <paramref name="filter"/> (all if null).</summary>
		public Task<RawDataInformation[]> Fetch(RawDataQuery query, FilterCondition filter, CancellationToken cancellationToken = default)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));
			return ClientCall.Run(_Disposed, cancellationToken, () => _Server.RawData.List(query.Targets, filter));
		}

		/// <summary>The descriptions of the files of the parts (the empty uuid is the root part).</summary>
		public Task<RawDataInformation[]> ListRawDataForParts(Guid[] partUuids, CancellationToken cancellationToken = default)
		{
			if (partUuids == null)
				throw new ArgumentNullException(nameof(partUuids));
			return Fetch(new RawDataQuery(partUuids.Select(RawDataTargetEntity.CreateForPart).ToArray()), null, cancellationToken);
		}

		/// <summary>The bytes of the target's file with the key, or null if there is none.</summary>
		public Task<byte[]> GetRawData(RawDataTargetEntity target, int key, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => _Server.RawData.GetData(target, key));
		}

		/// <summary>The bytes of the file <paramref name="info"/> describes (its target and key), or null.</summary>
		public Task<byte[]> GetRawData(RawDataInformation info, CancellationToken cancellationToken = default)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));
			return GetRawData(info.Target, info.Key, cancellationToken);
		}

		public Task<byte[]> GetRawDataForPart(Guid partUuid, int key, CancellationToken cancellationToken = default)
		{
			return GetRawData(RawDataTargetEntity.CreateForPart(partUuid), key, cancellationToken);
		}

		/// <summary>The bytes of each file the infos describe, with its description.</summary>
		public async Task<IEnumerable<RawData>> GetRawDataBulk(RawDataInformation[] infos, CancellationToken cancellationToken = default)
		{
			var result = new List<RawData>(infos.Length);
			foreach (var info in infos)
			{
				result.Add(new RawData(info, await GetRawData(info, cancellationToken).ConfigureAwait(false)));
			}
			return result;
		}

		/// <summary>The preview of the file: for an image the image, else null.</summary>
		public Task<byte[]> GetRawDataThumbnail(RawDataTargetEntity target, int key, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => _Server.RawData.GetThumbnail(target, key));
		}

		/// <summary>
		/// Adds a file to <paramref name="info"/>'s target with its name and MIME type; the server takes the key if it is
		/// specified and free, else gives the next free one, and sets size, MD5 and dates.
		/// </summary>
		public Task CreateRawData(RawDataInformation info, byte[] data, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => _Server.RawData.Create(info, data));
		}

		/// <summary>Replaces the name, MIME type and bytes of the file with <paramref name="info"/>'s target and key.</summary>
		public Task UpdateRawData(RawDataInformation info, byte[] data, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => _Server.RawData.Update(info, data));
		}

		/// <summary>Deletes the file with <paramref name="info"/>'s target and key, if there is one.</summary>
		public Task DeleteRawData(RawDataInformation info, CancellationToken cancellationToken = default)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));
			return ClientCall.Run(_Disposed, cancellationToken, () => _Server.RawData.Delete(info.Target, info.Key));
		}

		public void Dispose()
		{
			_Disposed = true;
		}
	}
}
