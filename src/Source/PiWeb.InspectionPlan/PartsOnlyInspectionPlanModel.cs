/*
 * Loads the whole part tree of a PiWeb server once during Connect into an in-memory cache, then
 * answers every indexer lookup, child query and descendant enumeration from that cache without
 * further server calls. Connect clears all earlier state and creates the database service. It then
 * reads service information, interface versions, configuration and catalogs, and fetches all
 * parts. Only the parts on the branch of the connection's root part are kept before the cache is
 * refilled. Connect always raises the connection-state and change events at its end, whether it
 * succeeded or failed, and Disconnect raises both as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class PartsOnlyInspectionPlanModel : AbstractInspectionPlanModel
	{
		private static readonly ILog Log = LogManager.GetLogger("InspectionPlanModel");

		/// <summary>
		/// Holds the loaded entities; cleared on every Connect and Disconnect and refilled only
		/// after Connect has fetched the parts.
		/// </summary>
		private CachingInspectionPlanModelHelper _Cache = new CachingInspectionPlanModelHelper();
		/// <summary>
		/// Set once at construction; decides whether GetParts asks for all attributes or none, and
		/// the single-argument constructor sets it to false.
		/// </summary>
		private readonly bool _FetchAttributes;

		private IQualityDatabase _DatabaseService;

		private RawDataModel _RawDataModel;

		private DatabaseConnection _Connection;

		private bool _IsConnected;

		private ServiceInformation _ServiceInformation;

		private InterfaceVersionRange _InterfaceVersionRange;

		private CatalogCollection _Catalogs;

		private Api.DataService.Rest.Configuration _Configuration;

		public PartsOnlyInspectionPlanModel(IQualityDatabaseFactory factory, bool fetchAttributes) : base(factory)
		{
			_FetchAttributes = fetchAttributes;
		}

		public PartsOnlyInspectionPlanModel(IQualityDatabaseFactory factory) : base(factory)
		{
			_FetchAttributes = false;
		}

		public override IInspectionPlanEntity this[PathInformation path] => _Cache[path];

		public override IInspectionPlanEntity this[PathInformation path, System.DateTime date] => _Cache[path, date];

		public override IInspectionPlanEntity this[Guid uuid] => _Cache[uuid];

		public override IInspectionPlanEntity this[Guid uuid, System.DateTime date] => _Cache[uuid, date];

		public override bool IsConnected => _IsConnected;

		public override DatabaseConnection Connection => _Connection;

		public override Api.DataService.Rest.Configuration Configuration => _Configuration;

		public override CatalogCollection Catalogs => _Catalogs;

		/// <summary>
		/// Falls back to a new empty instance, so callers get no null before Connect or after a
		/// failed one.
		/// </summary>
		public override ServiceInformation ServiceInformation => _ServiceInformation ?? new ServiceInformation();

		public override InterfaceVersionRange InterfaceVersionRange => _InterfaceVersionRange;

		public override InspectionPlanEntityComparer Comparer
		{
			get
			{
				return _Cache.Comparer;
			}
			set
			{
				_Cache.Comparer = value;
			}
		}

		public override RawDataModel RawDataModel => _RawDataModel;

		public override bool UseHistory { get; set; }

		public override void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler)
		{
			// A null handler is replaced by one created without context.
			loginRequestHandler = loginRequestHandler ?? LoginRequestHandlerFactory.CreateWithoutContext();
			Stopwatch stopwatch = Stopwatch.StartNew();
			_Connection = connection;
			try
			{
				// Precondition: a connection with a non-empty database URL, otherwise the
				// exception is logged and rethrown below.
				if (string.IsNullOrEmpty(Connection?.DatabaseUrl))
				{
					throw new InvalidOperationException("Unable to initialize inspection plan model: No connection available or no valid database url.");
				}

				// The five SetProgress calls below report progress inside this scope.
				using (Notifier.PushScope(100, 0, 5))
				{
					// Everything from a previous connection is dropped and the old service
					// disposed, so a failed reconnect leaves no data from the former server.
					_IsConnected = false;
					_Cache.Clear();
					_Catalogs = null;
					_Configuration = null;
					_ServiceInformation = null;
					_InterfaceVersionRange = null;
					_RawDataModel = null;
					_DatabaseService?.Dispose();

					// Listeners see the disconnected state here before the new data is loaded.
					RaiseConnectionStateChanged();

					_IsConnected = true;
					_DatabaseService = QualityDatabaseFactory.CreateQualityDatabase(Connection, loginRequestHandler, TimeSpan.FromMinutes(30.0));

					Log.Info("Connecting to PiWeb Server '" + Connection.DatabaseUrl + "'...");

					using (Notifier.PushMessage(ResourceHelper.Get(typeof(InspectionPlanModel), "ConfigurationSearch")))
					{
						// Each .Result blocks until the request completes; a failed request
						// throws, and the catch block below handles it.
						_ServiceInformation = _DatabaseService.DataServiceRest.GetServiceInformation().Result;
						_InterfaceVersionRange = _DatabaseService.DataServiceRest.GetInterfaceInformation().Result;
						Notifier.SetProgress();

						_Configuration = _DatabaseService.DataServiceRest.GetConfiguration().Result;
						Notifier.SetProgress();

						_Catalogs = new CatalogCollection(_DatabaseService.DataServiceRest.GetAllCatalogs().Result);
						Notifier.SetProgress();
					}

					// Sorting by path length puts parents before children (for example /A with
					// count 1 before /A/B with count 2), which lets the loop below find each
					// parent already added.
					InspectionPlanPart[] inspectionPlanParts = _DatabaseService.DataServiceRest.GetParts(
						null,
						null,
						ushort.MaxValue,
						new AttributeSelector(_FetchAttributes ? AllAttributeSelection.True : AllAttributeSelection.False),
						UseHistory)
						.Result.AsParallel()
						.OrderBy(p => p.Path.Count).ToArray();

					Dictionary<PathInformation, SimpleInspectionPlanEntity> inspectionPlanEntities = new Dictionary<PathInformation, SimpleInspectionPlanEntity>();

					// Without a configured root part the whole tree from the server root is used.
					PathInformation rootPath = _Connection.RootPart ?? PathInformation.Root;

					foreach (InspectionPlanPart inspectionPlanPart in inspectionPlanParts)
					{
						// Keeps parts below the root and ancestors of the root; with root /A/B, /A
						// and /A/B/C pass while /X is dropped.
						if (inspectionPlanPart.Path.IsBelow(rootPath) || rootPath.IsBelow(inspectionPlanPart.Path))
						{
							// A child is linked to its parent entity when that parent was kept;
							// otherwise it is built without one. Dictionary.Add throws on a
							// duplicate path, which aborts Connect through the catch block.
							inspectionPlanEntities.Add(inspectionPlanPart.Path, inspectionPlanEntities.TryGetValue(inspectionPlanPart.Path.ParentPath, out SimpleInspectionPlanEntity parent)
								? inspectionPlanPart.ToSimpleInspectionPlanEntity(_Configuration, _Catalogs, parent)
								: inspectionPlanPart.ToSimpleInspectionPlanEntity(_Configuration, _Catalogs));
						}
					}

					_Cache.RefillCache(inspectionPlanEntities.Values);
					Notifier.SetProgress();

					if (Log.IsDebugEnabled && ServiceInformation != null)
					{
						Log.DebugFormat("Successfully connected to Server '{3}' Version {0}, WSDL {1}, Security {2} in {4} ms.",
							ServiceInformation.Version,
							ServiceInformation.WsdlVersion,
							ServiceInformation.SecurityEnabled,
							ServiceInformation.Edition,
							stopwatch.ElapsedMilliseconds);
					}

					// The raw data model reuses the same database service and is created only
					// after the parts are cached.
					_RawDataModel = new RawDataModel(_DatabaseService.RawDataServiceRest);
					Notifier.SetProgress();

					_IsConnected = true;
				}
			}
			catch (Exception ex)
			{
				// The failure is logged and the model is marked disconnected before the exception
				// is rethrown; the finally block still raises both events.
				Log.Error(ex);
				_IsConnected = false;
				throw;
			}
			finally
			{
				RaiseConnectionStateChanged();
				RaiseChanged();
			}
		}

		/// <summary>
		/// Resets only the connection, the flag and the cache; catalogs, configuration and the
		/// database service stay until the next Connect or Dispose.
		/// </summary>
		public override void Disconnect()
		{
			_Connection = null;
			_IsConnected = false;
			_Cache.Clear();
			RaiseConnectionStateChanged();
			RaiseChanged();
		}

		/// <summary>
		/// An entity counts as current only if it is cached, its version is at least the given one
		/// and its timestamp is not earlier; cached version 5 is current for version 4 and not for
		/// version 6.
		/// </summary>
		public override bool IsCurrent(PathInformation path, uint version, System.DateTime timeStamp)
		{
			IInspectionPlanEntity old = this[path];
			return old != null
				   && old.Version >= version
				   && DateTimeComparer.Comparison(old.Timestamp, timeStamp) >= 0;
		}

		/// <summary>
		/// Wraps the synchronous cache lookup in an already completed task.
		/// </summary>
		public override Task<IInspectionPlanEntity[]> GetChildrenAsync(PathInformation parentPath, bool sorted)
		{
			return Task.FromResult(GetChildren(parentPath, sorted));
		}

		public override IInspectionPlanEntity[] GetChildren(PathInformation parentPath, bool sorted)
		{
			return _Cache.GetChildren(parentPath);
		}

		public override InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath)
		{
			return _Cache.HasChildren(parentPath);
		}

		public override IEnumerable<IInspectionPlanEntity> EnumerateDescendants(PathInformation parentPath, EnumerationMode mode, bool sorted, bool includeParent = false)
		{
			return _Cache.EnumerateDescendants(parentPath, mode, includeParent);
		}

		public override void FetchAll(CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths)
		{
			// do nothing
		}

		/// <summary>
		/// Uses the database service created by Connect and replaces the whole catalog collection
		/// with the fetched one.
		/// </summary>
		public async override Task RefreshCatalogues()
		{
			Catalog[] catalogs = await _DatabaseService.DataServiceRest.GetAllCatalogs();
			_Catalogs = new CatalogCollection(catalogs);
		}

		public override void FetchHistory(IEnumerable<PathInformation> paths)
		{
			throw new NotImplementedException("Explicitly fetching the history is not supported by this inspection plan model!");
		}

		protected override void Dispose(bool disposing)
		{
			// The database service is disposed only when disposing; base disposal follows in both
			// cases.
			if (disposing)
			{
				_RawDataModel = null;
				_DatabaseService?.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
