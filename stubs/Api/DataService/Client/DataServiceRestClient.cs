// Stand-in for PiWeb's data service REST client (outside code) that IQualityDatabase.DataServiceRest returns, written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Client
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Server;

	/// <summary>
	/// The client of a server's data service: its information, configuration, catalogues and inspection plan. It works
	/// on the in-memory server of its url; what it returns are copies the caller may change.
	/// </summary>
	public sealed class DataServiceRestClient : IDisposable
	{
		private readonly InMemoryServer _Server;
		private bool _Disposed;

		internal DataServiceRestClient(InMemoryServer server)
		{
			_Server = server ?? throw new ArgumentNullException(nameof(server));
		}

		private InspectionPlanStore Plan => _Server.InspectionPlan;

		public Task<ServiceInformation> GetServiceInformation(CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, _Server.GetServiceInformation);
		}

		public Task<InterfaceVersionRange> GetInterfaceInformation(CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, _Server.GetInterfaceInformation);
		}

		public Task<Configuration> GetConfiguration(CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, _Server.GetConfiguration);
		}

		/// <summary>Replaces the server's configuration (attribute definitions and versioning).</summary>
		public Task UpdateConfiguration(Configuration configuration, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => _Server.UpdateConfiguration(configuration));
		}

		public Task<Catalog[]> GetAllCatalogs(CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, _Server.GetCatalogs);
		}

		/// <summary>Writes catalogues: name, valid attributes and the entries they carry; unknown catalogues are added.</summary>
		public Task UpdateCatalogs(Catalog[] catalogs, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => _Server.UpdateCatalogs(catalogs));
		}

		public Task CreateCatalogEntries(Guid catalogUuid, CatalogEntry[] entries, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => _Server.CreateCatalogEntries(catalogUuid, entries));
		}

		/// <summary>
		/// The parts at and below <paramref name="partPath"/> (or the parts with <paramref name="partUuids"/>), down to
		/// <paramref name="depth"/> levels (default 1, 0 is the part alone), with their older versions if asked for.
		/// </summary>
		public Task<InspectionPlanPart[]> GetParts(PathInformation partPath = null, Guid[] partUuids = null, ushort? depth = null, AttributeSelector requestedPartAttributes = null, bool useHistory = false, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.GetParts(partPath, partUuids, depth, requestedPartAttributes, useHistory));
		}

		/// <summary>The part with the uuid, or null.</summary>
		public Task<InspectionPlanPart> GetPartByUuid(Guid partUuid, AttributeSelector requestedPartAttributes = null, bool useHistory = false, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.GetByUuids<InspectionPlanPart>(new[] { partUuid }, requestedPartAttributes, useHistory).SingleOrDefault());
		}

		/// <summary>
		/// The characteristics below <paramref name="partPath"/> (default the root), those of its sub parts included,
		/// down to <paramref name="depth"/> levels (default all), with their older versions if asked for.
		/// </summary>
		public Task<InspectionPlanCharacteristic[]> GetCharacteristics(PathInformation partPath = null, ushort? depth = null, AttributeSelector requestedCharacteristicAttributes = null, bool useHistory = false, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.GetCharacteristics(partPath, depth, requestedCharacteristicAttributes, useHistory));
		}

		public Task<InspectionPlanCharacteristic[]> GetCharacteristicsByUuids(Guid[] characteristicUuids, AttributeSelector requestedCharacteristicAttributes = null, bool useHistory = false, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.GetByUuids<InspectionPlanCharacteristic>(characteristicUuids, requestedCharacteristicAttributes, useHistory));
		}

		/// <summary>The characteristic with the uuid, or null.</summary>
		public Task<InspectionPlanCharacteristic> GetCharacteristicByUuid(Guid characteristicUuid, AttributeSelector requestedCharacteristicAttributes = null, bool useHistory = false, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.GetByUuids<InspectionPlanCharacteristic>(new[] { characteristicUuid }, requestedCharacteristicAttributes, useHistory).SingleOrDefault());
		}

		public Task CreateParts(InspectionPlanPart[] parts, bool versioningEnabled = false, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.Create(parts));
		}

		public Task CreateCharacteristics(InspectionPlanCharacteristic[] characteristics, bool versioningEnabled = false, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.Create(characteristics));
		}

		/// <summary>Writes parts found by uuid; a changed path moves the part with everything below it.</summary>
		public Task UpdateParts(InspectionPlanPart[] parts, bool versioningEnabled = false, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.Update(parts, versioningEnabled));
		}

		/// <summary>Writes characteristics found by uuid; a changed path moves the characteristic with its sub characteristics.</summary>
		public Task UpdateCharacteristics(InspectionPlanCharacteristic[] characteristics, bool versioningEnabled = false, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.Update(characteristics, versioningEnabled));
		}

		/// <summary>Deletes parts with everything below them and their raw data.</summary>
		public Task DeleteParts(Guid[] partUuids, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.Delete<InspectionPlanPart>(partUuids));
		}

		public Task DeleteCharacteristics(Guid[] characteristicUuids, CancellationToken cancellationToken = default)
		{
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.Delete<InspectionPlanCharacteristic>(characteristicUuids));
		}

		/// <summary>Removes what is below a part, except the kinds of entity in <paramref name="keepEntities"/>.</summary>
		public Task ClearPart(Guid partUuid, IEnumerable<ClearPartKeepEntities> keepEntities = null, CancellationToken cancellationToken = default)
		{
			var keep = new HashSet<ClearPartKeepEntities>(keepEntities ?? Enumerable.Empty<ClearPartKeepEntities>());
			return ClientCall.Run(_Disposed, cancellationToken, () => Plan.ClearPart(partUuid, keep));
		}

		public void Dispose()
		{
			_Disposed = true;
		}
	}
}
