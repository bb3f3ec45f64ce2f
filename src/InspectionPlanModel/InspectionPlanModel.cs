/*
 * Keeps an in-memory tree of inspection plan parts and characteristics, filled lazily from a PiWeb
 * data service or restored from a serialized node, and answers lookups by path or uuid. Lookups go
 * through GetModelItem, which tries the shared item cache first and, when connected with AutoFetch
 * on, walks down from the root item and fetches each missing level through FetchChildren. Fetched
 * server entities pass through AddChildren and InitializeModelItem, which copy attributes, record
 * history snapshots and register items in the cache, then prune items the server no longer
 * returns. Connect or Initialize has to run before any fetching, and Reset, used by both as well
 * as by Disconnect and Deserialize, discards the tree, cache and server metadata. Serialize and
 * Deserialize store the connection, configuration, catalogs, service information, the tree and a
 * shared attribute table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using DataService.Converters;
using DataService.Rest;
using log4net;
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.Api.Common;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using QualityDatabaseFactory = Zenlelio.WELVIREL.PiWeb.Connection.Models.QualityDatabaseFactory;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	/// <summary>
	/// Tree model backed by a quality database service; the synthetic root item, the cache and the
	/// history map together form the state that every fetch, lookup and serialization method reads
	/// and replaces.
	/// </summary>
	public class InspectionPlanModel : AbstractInspectionPlanModel {
		private static readonly ILog Log = LogManager.GetLogger(nameof(InspectionPlanModel));

		/// <summary>
		/// Maps an entity uuid to its history snapshots, sorted by ascending version by
		/// ApplyHistory; storing a null history removes the entry instead of keeping a null value.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, InspectionPlanModelItem[]> _HistoryItems = new ConcurrentDictionary<Guid, InspectionPlanModelItem[]>();

		/// <summary>
		/// Becomes true only after Connect has loaded the server metadata, or after Initialize has
		/// created a database service; Reset, Disconnect and a failed Connect set it back to false.
		/// </summary>
		private bool _IsConnected;

		private InspectionPlanEntityComparer _Comparer = new InspectionPlanEntityComparer();
		/// <summary>
		/// Synthetic item for PathInformation.Root; GetModelItem returns it directly for the root
		/// path or an empty uuid without asking the cache, and Reset and Deserialize replace the
		/// instance.
		/// </summary>
		private InspectionPlanModelItem _RootItem;
		/// <summary>
		/// Indexes items by path and by uuid and also remembers uuids the server did not know; its
		/// Lock object guards tree changes in AddChildren and FetchChildrenAsync.
		/// </summary>
		private InspectionPlanModelCache<InspectionPlanModelItem> _Cache = new InspectionPlanModelCache<InspectionPlanModelItem>();
		private QdbInterfaces.IQualityDatabase _DatabaseService;
		private DatabaseConnection _Connection;
		private global::Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration _Configuration;
		private CatalogCollection _Catalogs;
		private ServiceInformation _ServiceInformation;
		private InterfaceVersionRange _InterfaceVersionRange;
		private RawDataModel _RawDataModel;
		private bool _Disposed;

		/// <summary>
		/// AutoFetch starts enabled, so indexers and child queries fetch missing levels as soon as
		/// the model is connected.
		/// </summary>
		public InspectionPlanModel(IQualityDatabaseFactory factory) : base(factory) {
			AutoFetch = true;
			_RootItem = new InspectionPlanModelItem(this, PathInformation.Root);
		}

		/// <summary>
		/// Auto-fetching happens only when connected and AutoFetch is on; otherwise only items
		/// already in the tree are found and a missing path yields null.
		/// </summary>
		public override IInspectionPlanEntity this[PathInformation path] {
			get { return GetModelItem(path, IsConnected && AutoFetch); }
		}

		/// <summary>
		/// With UseHistory on, the current item is asked for its state at the date through its own
		/// date indexer; with it off the date is ignored and the current item is returned, and the
		/// uuid overload below behaves the same way.
		/// </summary>
		public override IInspectionPlanEntity this[PathInformation path, DateTime date] {
			get {
				var item = this[path];
				if (UseHistory)
					item = item?[date];
				return item;
			}
		}

		public override IInspectionPlanEntity this[Guid uuid] {
			get { return GetModelItem(uuid); }
		}

		public override IInspectionPlanEntity this[Guid uuid, DateTime date] {
			get {
				var item = this[uuid];
				if (UseHistory)
					item = item?[date];
				return item;
			}
		}

		/// <summary>
		/// Assigning a new service disposes the previous one first, so repeated Connect or
		/// Initialize calls do not keep the old service open alongside the new one.
		/// </summary>
		private QdbInterfaces.IQualityDatabase DatabaseService {
			get { return _DatabaseService; }
			set {
				_DatabaseService?.Dispose();
				_DatabaseService = value;
			}
		}

		public override RawDataModel RawDataModel {
			get { return _RawDataModel; }
		}

		/// <summary>
		/// Reports false while disconnected or when no service information has been loaded,
		/// whatever the server reported earlier.
		/// </summary>
		public bool SecurityEnabled {
			get {
				return IsConnected && _ServiceInformation?.SecurityEnabled == true;
			}
		}

		public override DatabaseConnection Connection {
			get { return _Connection; }
		}

		/// <summary>
		/// Gets whether the <see cref="InspectionPlanModel"/> is connected to a PiWeb server.
		/// </summary>
		/// <value>
		/// <c>true</c> if the <see cref="InspectionPlanModel"/> is connected; otherwise, <c>false</c>.
		/// </value>
		public override bool IsConnected {
			get { return _IsConnected; }
		}

		/// <summary>
		/// Gets or sets whether the underlying model should automatically fetch missing parts if they are requested.
		/// </summary>
		public bool AutoFetch { get; set; }

		/// <summary>
		/// Gets or sets whether to include history items in the underlying model when fetching.
		/// </summary>
		/// <remarks>Setting <see cref="UseHistory"/> back to <c>true</c> will not retroactively fetch history
		/// items, so you should call <see cref="AbstractInspectionPlanModel.FetchAll()"/> after changing it.</remarks>
		public override bool UseHistory { get; set; }

		/// <summary>
		/// Gets or sets the comparer used for sorting.
		/// </summary>
		/// <value>The comparer.</value>
		public override InspectionPlanEntityComparer Comparer {
			get { return _Comparer; }
			set {
				// A null comparer is replaced by a fresh default comparer rather than rejected.
				if (value == null) {
					value = new InspectionPlanEntityComparer();
				}

				// Reference comparison: assigning the same instance again neither marks items
				// unsorted nor raises the event.
				if (_Comparer == value) {
					return;
				}

				_Comparer = value;

				// The root item is not held in _Cache, so it is marked unsorted separately; every
				// cached item is marked too, so children are re-sorted lazily with the new
				// comparer.
				_RootItem.Sorted = false;
				_Cache.ForEach(item => { item.Sorted = false; });
				RaiseComparerChanged();
			}
		}

		public override global::Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration Configuration {
			get { return _Configuration; }
		}

		public override CatalogCollection Catalogs {
			get { return _Catalogs; }
		}

		public override ServiceInformation ServiceInformation {
			// Never returns null: before connecting or after Reset an empty ServiceInformation is
			// returned, which also means Serialize always writes a ServiceInformation node.
			get { return _ServiceInformation ?? new ServiceInformation(); }
		}

		public override InterfaceVersionRange InterfaceVersionRange {
			get { return _InterfaceVersionRange ?? new InterfaceVersionRange(); }
		}

		public IEnumerable<IInspectionPlanEntity> RootItems {
			// Sorted children of the synthetic root as currently loaded; this property triggers no
			// fetching.
			get { return _RootItem.GetChildren(true); }
		}

		/// <summary>
		/// Does nothing while disconnected. Without explicit paths it refetches the root level and,
		/// when recursive, continues with the path of every current top-level child; with paths
		/// given, the roots are not refetched. Cancellation is checked before each path, and
		/// progress is reported per path inside a scope sized to the number of paths that still
		/// need fetching.
		/// </summary>
		public override void FetchAll(CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths) {
			if (!IsConnected) {
				return;
			}

			e = e ?? new CancelEventArgs();

			if (paths == null || paths.Length == 0) {
				FetchRoots();
				if (recursive) {
					paths = _RootItem.GetChildren(false).Select(i => i.Path).ToArray();
				}

				if (paths == null || paths.Length == 0) {
					return;
				}
			}

			// Root paths are dropped because FetchRoots covers them, and paths whose whole loaded
			// subtree is already fetched (NeedFetch with deep) are skipped.
			var paths2Fetch = paths.Where(path => !path.IsRoot && NeedFetch(path, true)).ToList();

			// Heuristic to decide if a full refresh would be faster than lots of single refreshes of subtrees
			if (paths2Fetch.Count > 1000 || paths2Fetch.Any(path => path.Type == InspectionPlanEntity.Characteristic)) {
				// The list is replaced by the one path FindCommonParentPart computes from all of
				// them; a single characteristic path is enough to trigger this, as are more than
				// 1000 paths, so one subtree fetch replaces many.
				var rootPath = paths2Fetch.FindCommonParentPart();
				paths2Fetch.Clear();
				paths2Fetch.Add(rootPath);
			}

			using (Notifier.PushScope(100, 0, paths2Fetch.Count)) {
				foreach (var path in paths2Fetch) {
					if (e.Cancel) {
						return;
					}

					// Fetch recursive means fetch all children, children's children, etc
					// depending on the installation, this could be thousand/millions of parts
					if (recursive) {
						FetchChildrenRecursive(e, path);
					}
					//otherwise, just fetch childrens of the given path
					else {
						FetchChildren(path);
					}

					Notifier.SetProgress();
				}
			}
		}

		/// <summary>
		/// Depth-first: loads one level of the path, then recurses into each child part, never into
		/// characteristics. GetChildren calls FetchChildren again for a non-root path, which skips
		/// the request once that level is marked fetched. Cancellation stops the loop at the
		/// current level, and each caller further up checks it again before continuing.
		/// </summary>
		private void FetchChildrenRecursive(CancelEventArgs e, PathInformation path) {
			FetchChildren(path);
			var children = GetChildren(path, true).Where(InspectionPlanEntityExtensions.IsPart).Select(InspectionPlanEntityExtensions.GetPath).ToArray();
			foreach (var child in children) {
				if (e.Cancel) {
					break;
				}

				FetchChildrenRecursive(e, child);
			}
		}

		/// <summary>
		/// Shallow check: true when the item is unknown locally or its direct children were never
		/// fetched. The deep check also walks every loaded descendant with an explicit stack and
		/// returns true at the first one whose children are not fetched. Lookups run without
		/// auto-fetch, so this never contacts the server.
		/// </summary>
		public bool NeedFetch(PathInformation path, bool deep) {
			var item = GetModelItem(path, false);
			var needFetch = item == null || !item.ChildrenFetched;
			if (needFetch || !deep) {
				return needFetch;
			}

			// The capacity of 20 is only an initial size; the stack grows as deeper trees need it.
			var childrenToProcess = new Stack<IEnumerable<InspectionPlanModelItem>>(20);
			if (item.ChildCount > 0) {
				childrenToProcess.Push(item.GetChildren(false));
			}

			// Once needFetch is set, the inner break leaves the current batch and this condition
			// ends the walk, so the first unfetched descendant decides the result.
			while (childrenToProcess.Count > 0 && !needFetch) {
				foreach (var child in childrenToProcess.Pop()) {
					if (!child.ChildrenFetched) {
						needFetch = true;
						break;
					}

					if (child.ChildCount > 0) {
						childrenToProcess.Push(child.GetChildren(false));
					}
				}
			}

			return needFetch;
		}

		/// <summary>
		/// Forces a refetch of the children of every found part, even when its timestamps are
		/// unchanged.
		/// </summary>
		public bool RefreshParts(params PathInformation[] partPaths) {
			return RefreshParts(true, partPaths);
		}

		/// <summary>
		/// Returns false while disconnected or for a null array. Any root path means a full root
		/// refetch, which rebuilds the whole tree, and returns true without looking at the other
		/// paths. Otherwise each part is read from the server with depth 0, compared and refreshed,
		/// and the cache is rebuilt when any part changed. Exceptions from the batch request are
		/// logged and rethrown; RefreshSinglePart handles its own.
		/// </summary>
		public bool RefreshParts(bool force, params PathInformation[] partPaths) {
			if (!IsConnected || partPaths == null) {
				return false;
			}

			try {
				if (partPaths.Any(p => p.IsRoot)) {
					var timer = Stopwatch.StartNew();
					FetchRoots();
					Log.DebugFormat("Refreshed all parts (fetched root parts) in {0} ms.", timer.ElapsedMilliseconds);
					return true;
				}

				var refreshed = false;

				// Characteristic paths are dropped silently; if only characteristics were given,
				// the batch request is empty and false is returned.
				partPaths = partPaths.Where(p => p.Type == InspectionPlanEntity.Part).ToArray();
				using (Notifier.PushMessage(ResourceHelper.Get<InspectionPlanModel>("RefreshingCachedInspectionPlan"))) {
					// Fetch ALL requested parts at once
					var timer = Stopwatch.StartNew();
					var fetchedParts = FetchAllParts(partPaths);
					Log.DebugFormat($"Fetched {fetchedParts.Count} parts {timer.ElapsedMilliseconds} ms ");

					foreach (var partPath in partPaths) {
						refreshed |= RefreshSinglePart(partPath, force, fetchedParts);
					}

					if (refreshed) {
						// Rebuilds the path and uuid cache from the tree so it matches the
						// children that were just refetched.
						UpdateCachedPaths();
					}
				}

				return refreshed;
			} catch (Exception ex) {
				Log.ErrorFormat("Unable to refresh {0} parts: {1}", partPaths.Length, ex.Message);
				Log.Error(ex);
				throw;
			}
		}

		/// <summary>
		/// A part counts as refreshed only if its children had been fetched before and its server
		/// timestamp or characteristic change date, converted to local time, differs from the model
		/// item's; below a connection root part it must also lie beneath that root. Refreshed or
		/// forced parts get their next level refetched. Errors are logged and swallowed, returning
		/// whatever was computed before the error.
		/// </summary>
		private bool RefreshSinglePart(PathInformation partPath,
		                               bool force,
		                               Dictionary<PathInformation, InspectionPlanPart> fetchedParts) {
			var sw = Stopwatch.StartNew();
			var refreshed = false;
			var partPathString = partPath.ToString();
			try {
				// A part missing from the response triggers RefreshParts on its parent part path,
				// which climbs until an existing part or the root is reached. Example: /A/B/ gone
				// and /A/ present, so /A/ is refetched with force and B is pruned by AddChildren.
				if (!fetchedParts.TryGetValue(partPath, out var part) || part == null) {
					Log.DebugFormat($"'{partPath}' doesn't seem to exist in PiWeb Server - refetching parent path '{(partPath.ParentPartPath.IsRoot ? "<< Root >>" : partPath.ParentPartPath.ToString())}'...");
					// if the refreshable part's parent no longer exist, refetch it's parent so the part gets
					// purged out of the cache properly
					return RefreshParts(partPath.ParentPartPath);
				}

				// Retrieve the inspection plan model item, making sure the parent is loaded (if necessary)
				var modelItem = part != null ? GetModelItem(part.Path, true) : null;
				// GetModelItem with auto-fetch may load missing ancestors first; a null result
				// means the part exists on the server but is not reachable in the local tree.
				if (modelItem != null) {
					// Both sides are compared in local time; a part whose children were never
					// fetched is not counted as refreshed, since there is no loaded level to
					// replace.
					refreshed = modelItem.ChildrenFetched
								&& ((part.Timestamp.ToLocalTime() != modelItem.Timestamp)
									|| part.CharChangeDate.ToLocalTime() != modelItem.CharChangeDate)
						;
					// Copies the fresh server data into the item with a new attribute cache;
					// InitializeModelItem re-registers the item in _Cache under its current uuid.
					InitializeModelItem(modelItem, part, new Dictionary<ushort, LruCache<object, AttributeValue>>(), true);
				} else {
					Log.DebugFormat($"'{partPath}' exists in PiWeb Server, but could not be found in local inspection plan...");
				}

				// if we are below the connection's root part, we have to care about the visibility
				// because you can't connect to a root that is not visible.
				if (refreshed && Connection.RootPart != null) {
					refreshed = part.Path.IsBelow(Connection.RootPart);
				}

				// With force, FetchChildren bypasses the IsConnected, AutoFetch and NeedFetch
				// checks, so the level is requested even when nothing changed.
				if (refreshed || force) {
					// Data Service has no characteristics => fetch children should be fine
					FetchChildren(partPath, true);
				}

				if (part != null)
					Log.DebugFormat(
									$"Refreshed [{modelItem?.Uuid} => {part.Uuid}]'{partPathString}'{((refreshed || force) ? " with children" : "")} in {sw.ElapsedMilliseconds} ms [Timestamp: {modelItem?.Timestamp:u} => {part.Timestamp:u}, CharChangeTime: {modelItem?.CharChangeDate:u} => {part.CharChangeDate:u}].");
			} catch (Exception ex) {
				Log.Error($"Unable to refresh part '{partPathString}': {ex.Message}", ex);
			}

			return refreshed;
		}

		/// <summary>
		/// Sends one blocking depth-0 request per path, one after the other; each entry holds the
		/// single matching part or null when the server returns none. SingleOrDefault throws when
		/// more than one part comes back, which aborts the calling RefreshParts.
		/// </summary>
		private Dictionary<PathInformation, InspectionPlanPart> FetchAllParts(PathInformation[] partPaths) {
			var response = new Dictionary<PathInformation, InspectionPlanPart>(partPaths.Length);
			foreach (var partPath in partPaths) {
				response[partPath] = DatabaseService.DataServiceRest.GetParts(partPath, depth: 0)
													.GetAwaiter()
													.GetResult()
													.SingleOrDefault();
			}

			return response;
		}

		/// <summary>
		/// Reloads entities with their history and applies the results to items already in the
		/// tree. Items are looked up with AutoFetch, so missing ancestors may be fetched first, and
		/// unknown paths are dropped. Server entities whose path is not among the requested ones
		/// are ignored.
		/// </summary>
		public override void FetchHistory(IEnumerable<PathInformation> paths) {
			if (!IsConnected || DatabaseService.DataServiceRest == null) {
				return;
			}

			var modelItems = paths
						.Select(path => GetModelItem(path, AutoFetch))
						.FilterNull()
						.ToDictionary(k => k.Path);

			if (modelItems.Count <= 0) return;

			var sw = Stopwatch.StartNew();
			using (Notifier.PushMessage(ResourceHelper.Get(typeof(InspectionPlanModel), "FetchingAttributes"))) {
				// Example: 150 items are requested by uuid in two calls, one for characteristics
				// and one for parts; 250 items switch to subtree queries under each top-level path
				// from FindParentParts.
				var lowNodeCount = modelItems.Count < 200;
				var inspectionPlanItemList = new List<InspectionPlanBase>();
				Dictionary<ushort, LruCache<object, AttributeValue>> attributeCache;

				if (lowNodeCount) {
					// another Uuid is grouped and sent to the DataService in one request.
					var queryUuids = modelItems.Values
										  .Where(InspectionPlanEntityExtensions.IsPart)
										  .Select(i => i.Uuid)
										  .ToArray();
					var queryCharUuids = modelItems.Values
											  .Where(InspectionPlanEntityExtensions.IsCharacteristic)
											  .Select(i => i.Uuid)
											  .ToArray();
					inspectionPlanItemList.AddRange(DatabaseService.DataServiceRest.GetCharacteristicsByUuids(queryCharUuids, null, true)
																   .GetAwaiter()
																   .GetResult());
					inspectionPlanItemList.AddRange(DatabaseService.DataServiceRest.GetParts(null, queryUuids, depth: 0, useHistory: true)
																   .GetAwaiter()
																   .GetResult());
				} else {
					var roots = PathInformationExtension.FindParentParts(modelItems.Keys);
					foreach (var root in roots) {
						// Depth ushort.MaxValue with history asks for all characteristics below
						// the root in one request.
						inspectionPlanItemList.AddRange(DatabaseService.DataServiceRest.GetCharacteristics(root, ushort.MaxValue, null, true).GetAwaiter().GetResult());
						// Part data is requested only when the root itself was requested, because
						// depth 0 returns just that one part.
						if (!modelItems.ContainsKey(root))
							continue;
						inspectionPlanItemList.AddRange(DatabaseService.DataServiceRest.GetParts(root, depth: 0, useHistory: true).GetAwaiter().GetResult());
					}
				}

				attributeCache = new Dictionary<ushort, LruCache<object, AttributeValue>>();

				// InitializeModelItem stores the history snapshots in _HistoryItems through
				// ApplyHistory and refreshes the item's attributes and cache entries.
				foreach (var qdbItem in inspectionPlanItemList)
					if (modelItems.TryGetValue(qdbItem.Path, out var modelItem))
						InitializeModelItem(modelItem, qdbItem, attributeCache);

				Log.DebugFormat($"Fetched history for {modelItems.Count} items in {sw.ElapsedMilliseconds} ms.");
			}
		}

		/// <summary>
		/// Only replaces the stored connection; it creates no database service, does not reset the
		/// tree and leaves the connected state as it is.
		/// </summary>
		public void SetConnection(DatabaseConnection connection) {
			_Connection = connection;
		}

		/// <summary>
		/// Discards tree and cache by creating new instances rather than clearing them, and drops
		/// server metadata and the raw data model. It leaves _Connection, _InterfaceVersionRange,
		/// the database service and _HistoryItems untouched, and raises only the connection state
		/// event; callers raise Changed themselves.
		/// </summary>
		private void Reset() {
			_RootItem = new InspectionPlanModelItem(this, PathInformation.Root);
			_Cache = new InspectionPlanModelCache<InspectionPlanModelItem>();
			_IsConnected = false;

			_Catalogs = null;
			_Configuration = null;
			_ServiceInformation = null;
			_RawDataModel = null;

			RaiseConnectionStateChanged();
		}

		/// <summary>
		/// Order matters: the database service is created, then service information, interface
		/// range, configuration and catalogs are loaded, and only then is _IsConnected set, because
		/// the fetch helpers skip all work while disconnected. The five SetProgress calls match the
		/// scope's count of 5. On any failure the model stays disconnected and the exception is
		/// rethrown; in every case both events are raised.
		/// </summary>
		public override void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler) {
			// A handler without context is used when the caller passes none.
			loginRequestHandler = loginRequestHandler ?? LoginRequestHandlerFactory.CreateWithoutContext();

			try {
				// A null connection or an empty URL throws before any state changes; the catch
				// still clears the flag and the finally block still raises both events.
				if (String.IsNullOrEmpty(connection?.DatabaseUrl)) {
					throw new InvalidOperationException("Unable to initialize inspection plan model: No connection available or no valid database url.");
				}

				_Connection = connection;
				_IsConnected = false;

				Reset();
				RaiseChanged();

				using (Notifier.PushScope(100, 0, 5)) {
					// The service gets a 30 minute timeout and replaces, and so disposes, any
					// service from an earlier connection.
					DatabaseService = QualityDatabaseFactory.CreateQualityDatabase(connection, loginRequestHandler, TimeSpan.FromMinutes(30));

					Log.Info("Connecting to PiWeb Server '" + connection.DatabaseUrl + "'...");
					using (Notifier.PushMessage(ResourceHelper.Get(typeof(InspectionPlanModel), "ConfigurationSearch"))) {
						_ServiceInformation = DatabaseService.DataServiceRest.GetServiceInformation().GetAwaiter().GetResult();
						_InterfaceVersionRange = DatabaseService.DataServiceRest.GetInterfaceInformation().GetAwaiter().GetResult();
						Notifier.SetProgress();
						_Configuration = DatabaseService.DataServiceRest.GetConfiguration().GetAwaiter().GetResult();
						Notifier.SetProgress();
						_Catalogs = new CatalogCollection(DatabaseService.DataServiceRest.GetAllCatalogs().GetAwaiter().GetResult());
						Notifier.SetProgress();
					}

					_IsConnected = true;
					// FetchRoots logs and swallows its own errors, so a failed root fetch still
					// leaves the model connected with an incomplete tree.
					FetchRoots();
					Notifier.SetProgress();

					if (Log.IsDebugEnabled && _ServiceInformation != null) {
						Log.DebugFormat("Successfully connected to Server '{3}' Version {0}, WSDL {1}, Security {2}",
										_ServiceInformation.Version,
										_ServiceInformation.WsdlVersion,
										_ServiceInformation.SecurityEnabled,
										_ServiceInformation.Edition);
					}

					_RawDataModel = new RawDataModel(DatabaseService.RawDataServiceRest);
					Notifier.SetProgress();
				}
			} catch (Exception ex) {
				Log.Error(ex);

				_IsConnected = false;

				throw;
			} finally {
				RaiseConnectionStateChanged();
				RaiseChanged();
			}
		}

		/// <summary>
		/// Does not dispose the database service; the next Connect, Initialize or Dispose does
		/// that.
		/// </summary>
		public override void Disconnect() {
			_Connection = null;
			_IsConnected = false;

			Reset();
			RaiseChanged();
		}

		/// <summary>
		/// Initializes the inspection plan using the given configuration, catalogues and inspection plan.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="configuration"></param>
		/// <param name="catalogs"></param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="loginRequestHandler">The login callbacks.</param>
		public void Initialize(DatabaseConnection connection, global::Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration configuration, CatalogCollection catalogs, IEnumerable<InspectionPlanBase> inspectionPlan, ILoginRequestHandler loginRequestHandler = null) {
			// Builds the tree from a supplied inspection plan instead of fetching it. With a
			// connection, a database service is created and only service information is loaded;
			// the model then counts as connected, so later lookups with AutoFetch may reach the
			// server. Without a connection the model stays disconnected and works from the given
			// items only.
			Reset();

			_Connection = connection;
			_Configuration = configuration;
			_Catalogs = catalogs;

			// Configuration and catalogs are assigned first because ApplyAttributes needs both to
			// parse attribute values; lookups inside this call never auto-fetch since the model is
			// still disconnected.
			AddInspectionPlanCollection(inspectionPlan);

			if (_Connection != null) {
				DatabaseService = QualityDatabaseFactory.CreateQualityDatabase(
				                                                               Connection,
				                                                               loginRequestHandler ?? LoginRequestHandlerFactory.CreateWithoutContext());

				_ServiceInformation = DatabaseService.DataServiceRest.GetServiceInformation().GetAwaiter().GetResult();
				_RawDataModel = new RawDataModel(DatabaseService.RawDataServiceRest);
				_IsConnected = true;
			}

			RaiseChanged();
		}

		/// <summary>
		/// Fetches catalogues again from the server.
		/// </summary>
		public override async Task RefreshCatalogues() {
			// Replaces _Catalogs with the server's catalogs and raises CatalogsChanged only when
			// they differ by CatalogCollectionComparer; while disconnected it only logs.
			Log.Debug("Fetching catalogues.");
			if (IsConnected) {
				using (Notifier.PushMessage(ResourceHelper.Get(typeof(InspectionPlanModel), "CatalogueSearch"))) {
					var oldCatalogs = _Catalogs;
					var newCatalogs = await DatabaseService.DataServiceRest.GetAllCatalogs().ConfigureAwait(false);
					_Catalogs = new CatalogCollection(newCatalogs);
					// HaveCatalogsChanged compares only when a configuration is loaded; without
					// one no event is raised even though the catalogs were replaced.
					if (HaveCatalogsChanged(oldCatalogs)) {
						RaiseCatalogsChanged();
					}
				}
			} else {
				Log.Debug("Unable to fetch catalogues - inspection plan model is not connected.");
			}
		}

		/// <summary>
		/// Makes a blocking server request on every call; returns false while disconnected or when
		/// no configuration is loaded.
		/// </summary>
		public bool HasConfigurationChanged() {
			var configChanged = false;
			if (IsConnected && Configuration != null) {
				configChanged = !ConfigurationComparer.Default.Equals(
				                                                      DatabaseService.DataServiceRest.GetConfiguration().GetAwaiter().GetResult(),
				                                                      Configuration);
			}

			return configChanged;
		}

		private bool HaveCatalogsChanged(CatalogCollection oldCatalogs) {
			var catalogsChanged = false;
			if (IsConnected && Configuration != null) {
				catalogsChanged = !CatalogCollectionComparer.Default.Equals(oldCatalogs, _Catalogs);
			}

			return catalogsChanged;
		}

		/// <summary>
		/// The parent lookup itself may fetch synchronously; only the children level of a non-root
		/// parent is fetched asynchronously. Children of the root are never fetched here, they come
		/// from FetchRoots. An unknown parent yields an empty array.
		/// </summary>
		public override async Task<IInspectionPlanEntity[]> GetChildrenAsync(PathInformation parentPath, bool sorted) {
			var parentModelItem = GetModelItem(parentPath, IsConnected && AutoFetch);
			if (parentModelItem == null) {
				return new IInspectionPlanEntity[0];
			}

			if (parentPath != null && !parentPath.IsRoot) {
				await FetchChildrenAsync(parentPath).ConfigureAwait(false);
			}

			if (parentModelItem.ChildCount > 0) {
				return parentModelItem.GetChildren(sorted);
			}

			return new IInspectionPlanEntity[0];
		}

		/// <summary>
		/// Synchronous counterpart of GetChildrenAsync; FetchChildren blocks the caller until the
		/// level is loaded.
		/// </summary>
		public override IInspectionPlanEntity[] GetChildren(PathInformation parentPath, bool sorted) {
			var parentModelItem = GetModelItem(parentPath, IsConnected && AutoFetch);
			if (parentModelItem == null) {
				return new IInspectionPlanEntity[0];
			}

			if (parentPath != null && !parentPath.IsRoot) {
				FetchChildren(parentPath);
			}

			if (parentModelItem.ChildCount > 0) {
				return parentModelItem.GetChildren(sorted);
			}

			return new IInspectionPlanEntity[0];
		}

		/// <summary>
		/// Never fetches children and only reflects what is loaded: an unfetched parent reports
		/// NotFetchedYet even if ChildCount is already above zero, and a fetched parent without
		/// children reports HasNoChildren.
		/// </summary>
		public override InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath) {
			var parentModelItem = GetModelItem(parentPath, IsConnected && AutoFetch);
			if (parentModelItem == null) {
				return InspectionPlanEntityChildrenState.HasNoChildren;
			}

			if (parentModelItem.ChildrenFetched) {
				return parentModelItem.ChildCount > 0 ? InspectionPlanEntityChildrenState.HasChildren : InspectionPlanEntityChildrenState.HasNoChildren;
			}

			return InspectionPlanEntityChildrenState.NotFetchedYet;
		}

		/// <summary>
		/// Lazy iterator over already loaded items; nothing is fetched, and a null or root path
		/// starts from the synthetic root. Because it is lazy, the tree is read only while the
		/// caller enumerates.
		/// </summary>
		public override IEnumerable<IInspectionPlanEntity> EnumerateDescendants(PathInformation parentPath, EnumerationMode mode, bool sorted, bool includeParent = false) {
			var item = parentPath == null || parentPath.IsRoot ? _RootItem : GetModelItem(parentPath, false);
			if (item == null) {
				yield break;
			}

			if (includeParent) {
				yield return item;
			}

			if (item.ChildCount <= 0) {
				yield break;
			}

			switch (mode) {
				// depth first
				case EnumerationMode.AllDepthFirst: {
					// The stack is seeded in child order, so the last child is popped first.
					// Example: children a, b, c yield c, then c's whole subtree, then b, then a.
					var items = new Stack<InspectionPlanModelItem>(item.GetChildren(sorted));
					while (items.Count > 0) {
						item = items.Pop();
						yield return item;

						if (item.ChildCount <= 0) continue;
						foreach (var child in item.GetChildren(sorted)) {
							items.Push(child);
						}
					}

					break;
				}

				// breadth first
				case EnumerationMode.AllBreadthFirst: {
					var items = new Queue<InspectionPlanModelItem>(item.GetChildren(sorted));
					while (items.Count > 0) {
						item = items.Dequeue();
						yield return item;

						if (item.ChildCount <= 0) continue;
						foreach (var child in item.GetChildren(sorted)) {
							items.Enqueue(child);
						}
					}

					break;
				}

				// Characteristics are skipped together with their subtrees; parts are returned and
				// descended into.
				case EnumerationMode.Parts: {
					var items = new Stack<InspectionPlanModelItem>(item.GetChildren(sorted));
					while (items.Count > 0) {
						item = items.Pop();
						if (item.Type == InspectionPlanEntity.Characteristic) continue;
						if (item.Type == InspectionPlanEntity.Part)
							yield return item;
						if (item.ChildCount <= 0) continue;
						foreach (var child in item.GetChildren(sorted)) {
							items.Push(child);
						}
					}

					break;
				}

				case EnumerationMode.ChildParts: {
					foreach (var child in item.GetChildren(sorted)
											  .Where(i => i.Type == InspectionPlanEntity.Part)) {
						yield return child;
					}

					break;
				}

				case EnumerationMode.ChildCharacteristics: {
					foreach (var child in item.GetChildren(sorted)
											  .Where(i => i.Type == InspectionPlanEntity.Characteristic)) {
						yield return child;
					}

					break;
				}

				// Descends through parts and characteristics alike and returns only
				// characteristics, so characteristics nested below other characteristics are found
				// as well.
				case EnumerationMode.Characteristics: {
					var items = new Stack<InspectionPlanModelItem>(item.GetChildren(sorted));
					while (items.Count > 0) {
						item = items.Pop();
						if (item.Type == InspectionPlanEntity.Characteristic)
							yield return item;
						if (item.ChildCount <= 0) continue;
						foreach (var child in item.GetChildren(sorted)) {
							items.Push(child);
						}
					}

					break;
				}

				// Applies only to a part: it starts from the part's direct characteristics and
				// returns them with all their descendants, never entering child parts.
				case EnumerationMode.OwnedCharacteristics: {
						if (item.Type != InspectionPlanEntity.Part)
							yield break;

						var items = new Stack<InspectionPlanModelItem>(item.GetChildren(sorted).Where(i=>i.Type == InspectionPlanEntity.Characteristic));
						while (items.Count > 0) {
							item = items.Pop();
							yield return item;
							if (item.ChildCount <= 0) continue;
							foreach (var child in item.GetChildren(sorted)) {
								items.Push(child);
							}
						}

						break;
				}
			}
		}
		
		/// <summary>
		/// Hands the root and every loaded descendant, collected depth-first, to RefillWithRange so
		/// the cache is rebuilt from the current tree.
		/// </summary>
		private void UpdateCachedPaths() {
			IEnumerable<InspectionPlanModelItem> allItems = Enumerable.Empty<InspectionPlanModelItem>();
			allItems = allItems.Append(_RootItem);
			allItems = allItems.Concat(EnumerateDescendants(_RootItem.Path, EnumerationMode.AllDepthFirst, false).Cast<InspectionPlanModelItem>());
			_Cache.RefillWithRange(allItems);
		}

		/// <summary>
		/// True only when the item is loaded, its version is at least the given one and its
		/// timestamp is not older. Example: local version 5 with an equal timestamp is current for
		/// version 4 or 5 but not for 6.
		/// </summary>
		public override bool IsCurrent(PathInformation path, uint version, DateTime timeStamp) {
			var item = GetModelItem(path, false);
			return (item != null)
				   && (item.Version >= version)
				   && (!(DateTimeComparer.Comparison(item.Timestamp, timeStamp) < 0));
		}

		/// <summary>
		/// A cache hit returns at once. On a miss the tree is walked from the root one element at a
		/// time; with autoFetch, a level whose children were never fetched is fetched and retried,
		/// while a fetched level lacking the element ends the walk with null. Example: /A/ fetched
		/// but without B, so /A/B/ gives null with no server call.
		/// </summary>
		private InspectionPlanModelItem GetModelItem(PathInformation path, bool autoFetch) {
			if (path == null) {
				return null;
			}

			if (path.IsRoot) {
				return _RootItem;
			}

			// Fast access
			if (!_Cache.TryGetValue(path, out var item)) {
				// Root children have to exist first because the walk starts at _RootItem.
				if (autoFetch && !_RootItem.ChildrenFetched) {
					FetchRoots();
				}

				item = _RootItem;
				foreach (var pathElement in path) {
					if (item.TryGetChild(pathElement, out var child)) {
						item = child;
					} else if (autoFetch && !item.ChildrenFetched) {
						FetchChildren(item.Path);
						// After the fetch the indexer yields null when the server has no such
						// child, and the loop then stops.
						item = item[pathElement];
					} else {
						item = null;
					}

					if (item == null) {
						break;
					}
				}
			}

			return item;
		}

		/// <summary>
		/// Guid.Empty stands for the root. On a cache miss, while connected with AutoFetch, the
		/// uuid's path is resolved on the server and then looked up by path, which fetches the
		/// ancestors; otherwise the cache result, null on a miss, is returned.
		/// </summary>
		private IInspectionPlanEntity GetModelItem(Guid uuid) {
			if (uuid == Guid.Empty) {
				return _RootItem;
			}

			// Fast access
			if (_Cache.TryGetValue(uuid, out var item) || !IsConnected || !AutoFetch) {
				return item;
			}

			var path = FetchPath(uuid);
			if (path != null) {
				return this[path];
			}

			return item;
		}

		/// <summary>
		/// Clearing the characteristic change date makes a later RefreshParts see a difference from
		/// a server date and refetch the children. The lookup by uuid may itself fetch the part.
		/// </summary>
		public void InvalidatePart(Guid guid) {
			IInspectionPlanEntity part = this[guid];
			if (part != null)
				((InspectionPlanModelItem)part).CharChangeDate = null;
		}
		/// <summary>
		/// Used by ApplyHistory; a null array removes the stored history instead of storing null.
		/// </summary>
		internal void SetHistoryItems(Guid entityUuid, InspectionPlanModelItem[] history) {
			if (history != null) {
				_HistoryItems[entityUuid] = history;
			} else {
				_HistoryItems.TryRemove(entityUuid, out var _);
			}
		}

		internal InspectionPlanModelItem[] GetHistoryItems(Guid entityUuid) {
			_HistoryItems.TryGetValue(entityUuid, out var items);
			return items;
		}

		#region Fetching

		private void FetchChildren(PathInformation partPath, bool force = false) {
			// synchronous call cannot happen on ui mode as it will block the thread waiting for a response
			// thats why a seperate thread is kicked of and synchronues wait is started
			if (SkipFetch(partPath, force)) {
				return;
			}

			// FetchChildrenAsync runs on a pool thread and Wait blocks the caller; it catches and
			// reports its own errors, so Wait normally returns without an exception.
			Task.Run(() => FetchChildrenAsync(partPath, force))
				.Wait();
		}

		/// <summary>
		/// With force every check is bypassed; otherwise the fetch is skipped while disconnected,
		/// while AutoFetch is off, or when the item exists with its children already fetched, using
		/// the shallow NeedFetch.
		/// </summary>
		private bool SkipFetch(PathInformation partPath, bool force) {
			return !force && (!IsConnected || !AutoFetch || !NeedFetch(partPath, false));
		}

		/// <summary>
		/// Wraps one level fetch in ItemsFetching and ItemsFetched events; the latter is raised
		/// even after a failure, which goes to the notifier instead of being thrown.
		/// </summary>
		private async Task FetchChildrenAsync(PathInformation partPath, bool force = false) {
			if (SkipFetch(partPath, force)) {
				return;
			}

			RaiseItemsFetching(new PathEventArgs(partPath));
			using (Notifier.PushMessage(ResourceHelper.Format(typeof(InspectionPlanModel),
			                                                  "FetchChildren",
			                                                  partPath.ToString()))) {
				try {
					Log.DebugFormat($"Fetching next level for part '{partPath}'.");

					var item = GetModelItem(partPath, false);
					// check for invalidation of children due to reading/ chaning of history node/timestamp/properties
					if (item != null && item.ChildrenFetched) {
						item.ClearChildren(); // this erases grand- and - grand-children !
						_Cache.Remove(partPath); // for this kind of child deletion we don't need to especially update _Cache for grand+ grand children 
					}

					// And fetch the next level - only if our entity node hasn't been fetched yet!
					var fetchDepth = partPath.IsRoot || !InspectionPlanConfiguration.Configuration.EagerlyFetchedParts.Contains(partPath.Name) ? (ushort)1 : ushort.MaxValue;

					// A part whose name is in EagerlyFetchedParts loads its whole subtree (depth
					// ushort.MaxValue); the root and every other part load one level. Parts and
					// characteristics are requested one after the other outside the lock, and only
					// the merge into the tree runs under _Cache.Lock.
					var parts = await FetchParts(partPath, fetchDepth).ConfigureAwait(false);
					var characteristics = await FetchCharacteristics(partPath).ConfigureAwait(false);

					lock (_Cache.Lock) {
						AddChildren(partPath, parts, fetchDepth, InspectionPlanEntity.Part);
						// Characteristics are added with depth ushort.MaxValue, so every added
						// characteristic is marked as having its children fetched.
						AddChildren(partPath, characteristics, ushort.MaxValue, InspectionPlanEntity.Characteristic);
					}
				} catch (Exception ex) {
					NotifierInstance?.Error(ex, ex.GetBaseException().Message);
				} finally {
					RaiseItemsFetched(new PathEventArgs(partPath));
				}
			}
		}

		/// <summary>
		/// Characteristic paths cannot own parts, so an empty array is returned without a request.
		/// Errors are logged with the elapsed time and rethrown to FetchChildrenAsync.
		/// </summary>
		private async Task<InspectionPlanPart[]> FetchParts(PathInformation partPath, ushort depth) {
			if (partPath.Type == InspectionPlanEntity.Characteristic) {
				return new InspectionPlanPart[0];
			}

			var time = Stopwatch.StartNew();
			try {
				var response = (await DatabaseService.DataServiceRest.GetParts(partPath, depth: depth, useHistory: UseHistory)
				                                     .ConfigureAwait(false)).ToArray();
				Log.Debug($"Successfully fetched {response.Length} parts {(UseHistory ? "with history " : "")}below '{partPath}' in {time.ElapsedMilliseconds} ms.");
				return response;
			} catch (Exception ex) {
				Log.Error($"Error fetching parts below '{partPath}' in {time.ElapsedMilliseconds} ms: {ex.GetBaseException().Message}.", ex);
				throw;
			}
		}

		private async Task<InspectionPlanCharacteristic[]> FetchCharacteristics(PathInformation partPath) {
			var time = Stopwatch.StartNew();
			try {
				var response = (await DatabaseService.DataServiceRest.GetCharacteristics(partPath, useHistory: UseHistory)
				                                     .ConfigureAwait(false)).ToArray();
				Log.Debug($"Successfully fetched {response.Length} characteristics {(UseHistory ? "with history " : "")}below '{partPath}' in {time.ElapsedMilliseconds} ms.");
				return response;
			} catch (Exception ex) {
				Log.Error($"Error fetching characteristics below '{partPath}' in {time.ElapsedMilliseconds} ms: {ex.GetBaseException().Message}.", ex);
				throw;
			}
		}

		/// <summary>
		/// Merges server entities into the tree under _Cache.Lock; the lock is re-entrant for a
		/// caller that already holds it. Entities are sorted by path length so parents are added
		/// before their children, and one whose parent is not in the tree is logged and skipped.
		/// Afterwards items of the given kind below the parent that were not returned are removed,
		/// and ItemsChanged is raised for their parents.
		/// </summary>
		private void AddChildren(PathInformation parentPart, IEnumerable<InspectionPlanBase> plan, ushort fetchedDepth, InspectionPlanEntity entity) {
			lock (_Cache.Lock) {
				// first order by path count is very important! to prevent rows from being skipped by new row deletion
				var depth = fetchedDepth + parentPart.Count; // actually _really_ fetched depth
				// The parallel query still yields items ordered by path count once ToArray gathers
				// them, so the parents-first order holds.
				var sortedPlan = plan.AsParallel().OrderBy(p => p.Path.Count)
									 .ToArray();

				// those dictionaries are filled and cached with common attribute values
				var attributeCache = new Dictionary<ushort, LruCache<object, AttributeValue>>();

				// for checkup if a path still exists in inspection plan
				var updatedPaths = new HashSet<PathInformation>();
				foreach (var child in sortedPlan) {
					var parentPath = child.Path.ParentPath;
					var parentItem = GetModelItem(parentPath, false);
					if (parentItem == null && !parentPath.IsRoot) {
						Log.ErrorFormat($"Missing parent part '{parentPath}' when adding item '{child.Path}' - this should not happen under normal conditions!");
					}

					if (parentItem != null) {
						InspectionPlanModelItem item;

						// Get root
						if (child.Path.IsRoot) {
							item = _RootItem;
						} else if (!parentItem.TryGetChild(child.Path.TypedName, out item)) {
							// Add item
							item = new InspectionPlanModelItem(this, child.Path);
							parentItem.AddChild(item);
						}

						// Apply node data
						InitializeModelItem(item, child, attributeCache);
						// The or-assignment keeps a true flag from an earlier fetch; a refetch
						// never resets it to false here. Parts above the fetched depth also take
						// over the server's characteristic change date.
						item.ChildrenFetched |= child.Path.Count < depth;
						if (child.Path.Count < depth && child is InspectionPlanPart part) {
							item.CharChangeDate = part.CharChangeDate;
						}
					}

					updatedPaths.Add(child.Path);
				}

				// now remove all paths that are not part of the online model anymore
				var changedPaths = new HashSet<PathInformation>();
				// Parts are pruned only among the parent's direct children; characteristics are
				// pruned through the whole loaded subtree.
				if (entity == InspectionPlanEntity.Part) {
					RemoveDeletedInspectionPlanItems(GetModelItem(parentPart, false), InspectionPlanEntityExtensions.IsPart,
					                                 updatedPaths, changedPaths, false);
				} else {
					RemoveDeletedInspectionPlanItems(GetModelItem(parentPart, false), InspectionPlanEntityExtensions.IsCharacteristic,
					                                 updatedPaths, changedPaths, true);
				}

				if (changedPaths.Count > 0) {
					RaiseItemsChanged(new PathEventArgs(changedPaths));
				}
			}
		}

		/// <summary>
		/// Removes each matching child whose path is not in existing from its parent and from
		/// _Cache, and records the parent path as changed. With recursive it also descends into
		/// every matching child that still has children, including removed ones, and adds their
		/// counts. Returns the total that _Cache.Remove reported.
		/// </summary>
		private int RemoveDeletedInspectionPlanItems(InspectionPlanModelItem parent, Func<IInspectionPlanEntity, bool> filter, HashSet<PathInformation> existing, HashSet<PathInformation> changedPaths, bool recursive) {
			if (parent == null) return 0;
			var removeCount = 0;

			// ToArray takes a snapshot because children are removed from the parent while
			// iterating.
			foreach (var child in parent.GetChildren(false).Where<InspectionPlanModelItem>(filter).ToArray()) {
				if (!existing.Contains(child.Path)) {
					var parentItem = (InspectionPlanModelItem)child.Parent;
					parentItem.RemoveChild(child.Path.TypedName);
					removeCount += _Cache.Remove(child.Path);
					changedPaths.Add(parentItem.Path);
				}

				if (recursive && child.ChildCount > 0) {
					removeCount += RemoveDeletedInspectionPlanItems(child, filter, existing, changedPaths, true);
				}
			}

			if (removeCount > 0) {
				Log.Debug("Removed " + removeCount + " items from local inspection plan model that do not exist any more.");
			}

			return removeCount;
		}

		/// <summary>
		/// Rebuilds the top of the tree from scratch by clearing cache and root children first.
		/// With a connection root part below the root, each ancestor is fetched alone with depth 0,
		/// outermost first, and marked fetched, before the root part's own level is forced.
		/// Failures are logged, not thrown, and Changed is raised in all cases; a missing ancestor
		/// returns early with the root item not marked fetched.
		/// </summary>
		private void FetchRoots() {
			var timer = Stopwatch.StartNew();
			using (NotifierInstance.PushMessage(ResourceHelper.Get(typeof(InspectionPlanModel), "FetchRootParts"))) {
				_Cache.Clear();
				_RootItem.ClearChildren();

				try {
					// Requires Connection to be set; a null or root RootPart means the whole top
					// level is fetched with force.
					if (Connection.RootPart == null || Connection.RootPart.IsRoot) {
						FetchChildren(PathInformation.Root, true);
					} else {
						// is never the case for ws
						// Fetch each part of the row path without the properties of all parents, because fetching 
						// all properties of the real root part only will cause a timeout with the new web services.
						foreach (var pathToFetch in GetAllParentPaths(Connection.RootPart).Reverse().ToArray()) {
							var fetchTime = Stopwatch.StartNew();
							var item = DatabaseService.DataServiceRest
													  .GetParts(pathToFetch, depth: 0, useHistory: UseHistory)
													  .GetAwaiter()
													  .GetResult()
													  .SingleOrDefault();

							if (item == null) {
								Log.Warn(
								         $"Unable to root part '{pathToFetch}' {(UseHistory ? "with history " : "")}in {timer.ElapsedMilliseconds} ms: This should normally not happen but can happen if the user has no access to this part.");
								return;
							}

							// Each ancestor is added below its parent with depth 1 and then marked
							// fetched by hand, so lookups with auto-fetch treat it as complete and
							// do not request its other children.
							AddChildren(pathToFetch.ParentPartPath, new[] { item }, 1, InspectionPlanEntity.Part);
							GetModelItem(pathToFetch, false).ChildrenFetched = true;
							
							Log.Debug($"Successfully fetched root part '{pathToFetch}' {(UseHistory ? "with history " : "")}in {fetchTime.ElapsedMilliseconds} ms.");
						}

						FetchChildren(Connection.RootPart, true);
					}

					_RootItem.ChildrenFetched = true;
					Log.Debug($"Successfully fetched all root parts {(UseHistory ? "with history " : "")}in {timer.ElapsedMilliseconds} ms.");
				} catch (Exception ex) {
					Log.Error($"Error fetching all root parts in {timer.ElapsedMilliseconds} ms: {ex.GetBaseException().Message}.", ex);
				} finally {
					RaiseChanged();
				}
			}
		}

		/// <summary>
		/// Yields each ancestor from the immediate parent up to and including the root. Example:
		/// /A/B/ yields /A/ and then the root.
		/// </summary>
		private static IEnumerable<PathInformation> GetAllParentPaths(PathInformation path) {
			var current = path;
			do {
				current = current.ParentPath;
				yield return current;
			} while (!current.IsRoot);
		}

		/// <summary>
		/// Returns null without a request while disconnected, for Guid.Empty, or for a uuid already
		/// recorded as unknown. Otherwise asks the server for a characteristic with that uuid, then
		/// for a part. Errors are logged and yield null without the uuid being recorded.
		/// </summary>
		private PathInformation FetchPath(Guid uuid) {
			if (!IsConnected || uuid == Guid.Empty || _Cache.IsNonExistingUuid(uuid))
				return null;

			PathInformation pathInformation = null;
			using (Notifier.PushMessage(ResourceHelper.Get(typeof(InspectionPlanModel), "FetchPathInformation"))) {
				try {
					var watch = Stopwatch.StartNew();
					// As in FetchChildren, the blocking calls run on a pool thread while the
					// caller waits for the result.
					pathInformation = Task.Run(() => {
						var characteristic = DatabaseService.DataServiceRest.GetCharacteristicByUuid(uuid).GetAwaiter()
															.GetResult();
						var path = characteristic?.Path;
						if (path == null) {
							var part = DatabaseService.DataServiceRest.GetPartByUuid(uuid).GetAwaiter().GetResult();
							if (part == null)
								return null;
							path = part.Path;
						}

						return path;
					}).GetAwaiter().GetResult();

					// Recording the uuid as unknown makes later FetchPath calls for it return null
					// without asking the server.
					if (pathInformation == null)
						_Cache.AddNonExistingUuid(uuid);

					Log.Debug($"Fetched item path in {watch.ElapsedMilliseconds} ms. ({uuid} => {(pathInformation != null ? pathInformation.ToString() : "<null>")})");
				} catch (Exception ex) {
					Log.Info($"Unable to fetch item path for uuid '{uuid}': {ex.GetBaseException().Message}");
					Log.Debug(ex.GetBaseException());
				}
			}

			return pathInformation;
		}

		#endregion

		#region Inspection plan cache

		/// <summary>
		/// Builds tree items from a supplied plan ordered with PathDepthComparer; root entries are
		/// ignored. Every created item is marked fetched, so lookups never auto-fetch below it, and
		/// a second entry with a typed name already present under the parent is skipped.
		/// </summary>
		private void AddInspectionPlanCollection(IEnumerable<InspectionPlanBase> inspectionPlan) {
			var attributeCache = new Dictionary<ushort, LruCache<object, AttributeValue>>();
			foreach (var qdbItem in inspectionPlan.OrderBy(qdbItem => qdbItem.Path,
			                                               new PathDepthComparer())) {
				if (!qdbItem.Path.IsRoot) {
					var parentPath = qdbItem.Path.ParentPath;
					var parentItem = GetModelItem(parentPath, false);

					if (parentItem == null) {
						var currentPath = PathInformation.Root;
						var item = _RootItem;

						foreach (var pathElement in parentPath) {
							currentPath = PathInformation.Combine(currentPath, pathElement);
							if (!item.TryGetChild(pathElement, out parentItem)) {
								// Missing ancestors are created as placeholders with a new random
								// uuid; they are not initialized, so they stay out of _Cache.
								parentItem = new InspectionPlanModelItem(this, currentPath) {
								                                                                Uuid = Guid.NewGuid(),
								                                                                ChildrenFetched = true
								                                                            };
								item.ChildrenFetched = true;
								item.AddChild(parentItem);
							}
							item = parentItem;
						}
					}

					// Only the first entry for a typed name under a parent is kept; later
					// duplicates are skipped.
					if (parentItem != null && !parentItem.ContainsChild(qdbItem.Path.TypedName)) {
						var item = new InspectionPlanModelItem(this, qdbItem.Path)
						           {
						           	ChildrenFetched = true
						           };
						InitializeModelItem(item, qdbItem, attributeCache);
						parentItem.AddChild(item);
					}
				}
			}
		}

		/// <summary>
		/// Copies uuid, timestamp, comment, version, history and attributes from the server entity
		/// and marks the parent unsorted, since changed values can change the sort order. With
		/// addToCache, cache entries tied to a changed uuid are removed before the item is added
		/// again; history snapshots pass false and never enter _Cache.
		/// </summary>
		private void InitializeModelItem(InspectionPlanModelItem item, InspectionPlanBase qdbItem, Dictionary<ushort, LruCache<object, AttributeValue>> attributeCache, bool addToCache = true) {
			if (addToCache) {
				// Example: the item held uuid X and the server now reports Y, so the entries found
				// under X and under Y are removed by their paths before re-adding. A new item
				// still holding Guid.Empty skips this removal.
				if (item.Uuid != qdbItem.Uuid) {
					// Guid was modified
					if (item.Uuid != Guid.Empty || qdbItem.Uuid == Guid.Empty) {
						// Remove old uuid key
						_Cache.Remove(_Cache[item.Uuid]?.Path);

						// Item has changed, remove the child model item from the cache.
						// The uuid might still be the same but the values contained are different
						_Cache.Remove(_Cache[qdbItem.Uuid]?.Path);
					}
				}
			}

			item.Uuid = qdbItem.Uuid;
			item.Timestamp = qdbItem.Timestamp;
			item.Comment = qdbItem.Comment;
			item.Version = qdbItem.Version;
			ApplyHistory(qdbItem, attributeCache);
			ApplyAttributes(item, qdbItem, attributeCache);

			// Changed properties will most probably impact the sorting order of the parent element
			if (item.Parent != null) {
				((InspectionPlanModelItem)item.Parent).Sorted = false;
			}

			if (addToCache) {
				_Cache.Add(item);
			}
		}

		/// <summary>
		/// Without a configuration or without attributes the item gets an empty array. An attribute
		/// with no definition for the entity type is dropped. Equal parsed values for one key share
		/// one AttributeValue instance through the per-key LRU cache, which is created on first use
		/// of a key.
		/// </summary>
		private void ApplyAttributes(InspectionPlanModelItem item, InspectionPlanBase qdbItem, Dictionary<ushort, LruCache<object, AttributeValue>> attributeCache) {
			if (Configuration == null || qdbItem.Attributes == null || qdbItem.Attributes.Length == 0) {
				item.Attributes = new AttributeValue[0];
				return;
			}

			var length = 0;
			var attributes = new AttributeValue[qdbItem.Attributes.Length];

			if (Configuration != null) {
				var type = qdbItem is InspectionPlanCharacteristic ? Entity.Characteristic : Entity.Part;

				foreach (var attribute in qdbItem.Attributes) {
					var definition = Configuration.GetDefinition(type, attribute.Key);
					if (definition == null)
						continue;
					var parsedValue = attribute.RawValue;
					// Raw values are used as they are, unless one is missing for a non-null
					// attribute or the definition is a catalog one; then the definition parses the
					// value against Catalogs.
					if ((!attribute.IsNull() && parsedValue == null)
						|| definition is CatalogAttributeDefinition) {
						parsedValue = definition.GetParsedAttributeValue(Catalogs, attribute);
					}

					// A non-catalog null attribute keeps an entry with a null value; any other
					// attribute without a parsed value is dropped.
					if (attribute.IsNull() && !(definition is CatalogAttributeDefinition)) {
						// catalog values are handled as null to check for existing key inside the catalog
						attributes[length++] = new AttributeValue(attribute.Key, null);
					} else if (parsedValue != null) {
						if (!attributeCache.TryGetValue(attribute.Key, out var cache))
							attributeCache[attribute.Key] = cache = new LruCache<object, AttributeValue>(1500, 2000, true);

						var cachedValue = default(AttributeValue);
						if (!cache.TryGetValue(parsedValue, ref cachedValue)) {
							cachedValue = new AttributeValue(attribute.Key, parsedValue);
							cache.Add(parsedValue, cachedValue);
						}

						attributes[length++] = cachedValue;
					}
				}
			}

			// Dropped attributes leave unused slots, so the array is shrunk to the count filled.
			// Example: 5 attributes with 2 lacking definitions end as an array of 3.
			if (length != attributes.Length) {
				Array.Resize(ref attributes, length);
			}

			item.Attributes = attributes;
		}

		/// <summary>
		/// Builds snapshot items from the entity's history, initializes them without touching
		/// _Cache, sorts them by ascending version and stores them under the entity uuid; without
		/// history the stored snapshots are removed.
		/// </summary>
		private void ApplyHistory(InspectionPlanBase qdbItem, Dictionary<ushort, LruCache<object, AttributeValue>> attributeCache) {
			var history = (qdbItem as InspectionPlanCharacteristic)?.History ??
						  (qdbItem as InspectionPlanPart)?.History;

			if (history != null) {
				var historyList = new List<InspectionPlanModelItem>(history.Length);

				foreach (var historyItem in history) {
					InspectionPlanModelItem histItem = new InspectionPlanModelItem(this, historyItem.Path);
					histItem.ChildrenFetched = true;
					InitializeModelItem(histItem, historyItem, attributeCache, false);
					historyList.Add(histItem);
				}

				historyList.Sort((i1, i2) => i1.Version.CompareTo(i2.Version));
				// Stored after all snapshots were initialized, so a snapshot's own ApplyHistory
				// call under the same uuid cannot overwrite the final list.
				SetHistoryItems(qdbItem.Uuid, historyList.ToArray());
			} else {
				SetHistoryItems(qdbItem.Uuid, null);
			}
		}

		#region Removing

		/// <summary>
		/// Prunes loaded descendants that are not kept and raises ItemsChanged with the affected
		/// paths, even when there are none.
		/// </summary>
		public void ClearItems(ISet<PathInformation> pathsToKeep) {
			var changedPaths = RemoveDescendants(_RootItem, pathsToKeep);
			RaiseItemsChanged(new PathEventArgs(changedPaths));
		}

		/// <summary>
		/// Keeping the root keeps everything. For each child not kept, characteristics directly
		/// under the root are spared, a child with a kept path below it is recursed into, and any
		/// other child loses all its children but stays in place. Example: keeping /A/B/ recurses
		/// into /A/, empties /A/C/ and leaves /A/B/ untouched.
		/// </summary>
		private static IEnumerable<PathInformation> RemoveDescendants(InspectionPlanModelItem item, ICollection<PathInformation> pathsToKeep) {
			var childrenToRemove = item.GetChildren(false).Where(c => !pathsToKeep.Contains(c.Path));
			var pathsChanged = new HashSet<PathInformation>();

			if (pathsToKeep.Contains(PathInformation.Root)) {
				return pathsChanged;
			}
			
			foreach (var currentChild in childrenToRemove) {
				if (currentChild.Type == InspectionPlanEntity.Characteristic &&
				    PathInformationComparer.Default.Equals(currentChild.Parent.Path, PathInformation.Root)) //without this check our characteristics would get deleted
					continue;
				if (pathsToKeep.Any(p => p.IsBelow(currentChild.Path))) {
					// Remove children below paths to keep
					var descendantPaths = RemoveDescendants(currentChild, pathsToKeep);
					pathsChanged.UnionWith(descendantPaths);
				} else if (currentChild.ChildCount > 0) {
					// Remove children completely
					currentChild.ClearChildren();
					pathsChanged.Add(currentChild.Path);
				}
			}

			return pathsChanged;
		}

		#endregion

		#endregion


		#region Serialization

		/// <summary>
		/// Serializes the inspection plan.
		/// </summary>
		/// <param name="node">The node.</param>
		public void Serialize(IWritableNode node) {
			// Writes the connection, configuration, catalogs and service information as separate
			// nodes, then the tree as an XML stream, then the attribute table with
			// BinaryFormatter, and finally UseHistory. The table is shared with
			// _RootItem.Serialize, which fills it while writing the tree. The cache is rebuilt
			// from the tree at the end.
			if (Connection != null) {
				node.PushNode("Connection");
				node.PushNode("DatabaseConnection");
				DatabaseConnectionSerializer.Serialize(Connection, node);
				node.PopNode();
				node.PopNode();
			}

			// Store configuration
			if (Configuration != null) {
				node.PushNode("Configuration");
				node.WriteRawData(Configuration.ToSoap(), "Configuration", false, SerializationHelper.WriteXML);
				node.PopNode();
			}

			// Catalogs
			if (Catalogs != null) {
				node.PushNode("Catalogues");
				node.WriteRawData(Catalogs.ToSoap().ToList(), "Catalogues", false, SerializationHelper.WriteXML);
				node.PopNode();
			}

			// ServiceInformation
			if (ServiceInformation != null) {
				node.PushNode("ServiceInformation");
				node.WriteRawData(ServiceInformation.ToSoap(), "ServiceInformation", false, SerializationHelper.WriteXML);
				node.PopNode();
			}

			// Create the string cache
			var attributes = new BidiDictionary<object, int>(10000) {{DBNull.Value, 0x0000}};

			// Store the inspection plan as binary data
			if (_RootItem.ChildCount > 0) {
				// An empty tree writes no structure node, and Deserialize then keeps the empty
				// root created by Reset.
				using (var memoryStream = new MemoryStream()) {
					using (var serializer = Serializer.CreateXmlStreamSerializer(memoryStream)) {
						serializer.PushNode("Root");
						_RootItem.Serialize(serializer, this, attributes, true);
						serializer.PopNode();
					}

					node.PushNode("InspectionPlanStructure");
					node.WriteRawData("InspectionPlanStructure", memoryStream.ToArray());
					node.PopNode();
				}
			}

			// Store attribute table
			if (attributes.Count > 0) {
				// The table starts with DBNull.Value at index 0, so its count is never zero and
				// this node is always written. Catalog entries are stored as
				// InspectionPlanSerializationCatalogEntry, which Deserialize converts back.
				node.PushNode("Attributes");

				var serializableAttributes = attributes.LeftKeys.ToArray();
				for (var i = 0; i < serializableAttributes.Length; i++) {
					if (serializableAttributes[i] is CatalogEntry entry) {
						serializableAttributes[i] = new InspectionPlanSerializationCatalogEntry(entry);
					}
				}

				node.WriteRawData(serializableAttributes, "Attributes", false, delegate(Stream stream, object[] atts) {
					var formatter = new BinaryFormatter();
					formatter.Serialize(stream, atts);
				});
				node.PopNode();
			}

			node.WriteBooleanElement(nameof(UseHistory), UseHistory);

			UpdateCachedPaths();
		}

		/// <summary>
		/// Serializable copy of a catalog entry, holding its key and attributes; ToCatalogEntry
		/// rebuilds the catalog entry after reading.
		/// </summary>
		[Serializable]
		class InspectionPlanSerializationCatalogEntry : System.Runtime.Serialization.ISerializable {
			public InspectionPlanSerializationCatalogEntry(CatalogEntry entry) {
				Key = entry.Key;
				Attributes = entry.Attributes.Select(a => new InspectionPlanSerializationAttribute(a)).ToArray();
			}

			/// <summary>
			/// Accepts each member under its plain name, an underscore-prefixed field name or an
			/// auto-property backing field name; unknown names are ignored. The key is read as a
			/// 16-bit signed integer.
			/// </summary>
			protected InspectionPlanSerializationCatalogEntry(SerializationInfo info, StreamingContext context) {
				var serializedVars = info.GetEnumerator();
				while (serializedVars.MoveNext()) {
					var curVar = serializedVars.Current;
					switch (curVar.Name) {
						case nameof(Key):
						case "_" + nameof(Key):
						case "<" + nameof(Key) + ">k__BackingField":
							Key = info.GetInt16(curVar.Name);
							break;
						case nameof(Attributes):
						case "_" + nameof(Attributes):
						case "<" + nameof(Attributes) + ">k__BackingField":
							Attributes = (InspectionPlanSerializationAttribute[])info.GetValue(curVar.Name, typeof(InspectionPlanSerializationAttribute[]));
							break;
					}
				}
			}

			private short Key { get; }
			private InspectionPlanSerializationAttribute[] Attributes { get; }

			public CatalogEntry ToCatalogEntry() {
				return new CatalogEntry {
				                        	Key = Key,
				                        	Attributes = Attributes.Select(a => a.ToAttribute()).ToArray()
				                        };
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context) {
				info.AddValue(nameof(Key), Key);
				info.AddValue(nameof(Attributes), Attributes, typeof(InspectionPlanSerializationAttribute[]));
			}
		}

		/// <summary>
		/// Serializable copy of one attribute with its key, string value and raw value, used inside
		/// InspectionPlanSerializationCatalogEntry.
		/// </summary>
		[Serializable]
		class InspectionPlanSerializationAttribute : System.Runtime.Serialization.ISerializable {
			public InspectionPlanSerializationAttribute(Attribute att) {
				Key = att.Key;
				Value = att.Value;
				RawValue = att.RawValue;
			}

			/// <summary>
			/// Same name matching as the catalog entry copy; the key is read as a 16-bit unsigned
			/// integer and the raw value as an arbitrary object.
			/// </summary>
			protected InspectionPlanSerializationAttribute(SerializationInfo info, StreamingContext context) {
				var serializedVars = info.GetEnumerator();
				while (serializedVars.MoveNext()) {
					var curVar = serializedVars.Current;
					switch (curVar.Name) {
						case nameof(Key):
						case "_" + nameof(Key):
						case "<" + nameof(Key) + ">k__BackingField":
							Key = info.GetUInt16(curVar.Name);
							continue;
						case nameof(Value):
						case "_" + nameof(Value):
						case "<" + nameof(Value) + ">k__BackingField":
							Value = info.GetString(curVar.Name);
							continue;
						case nameof(RawValue):
						case "_" + nameof(RawValue):
						case "<" + nameof(RawValue) + ">k__BackingField":
							RawValue = info.GetValue(curVar.Name, typeof(object));
							continue;
					}
				}
			}

			/// <summary>
			/// The raw value takes precedence; the string value is used only when no raw value was
			/// stored.
			/// </summary>
			public Attribute ToAttribute() {
				if (RawValue == null) {
					return new Attribute(Key, Value);
				}

				return new Attribute(Key, RawValue);
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context) {
				info.AddValue(nameof(Key), Key);
				info.AddValue(nameof(Value), Value);
				info.AddValue(nameof(RawValue), RawValue, typeof(object));
			}

			private ushort Key { get; }
			private string Value { get; }
			private object RawValue { get; }
		}

		/// <summary>
		/// Deserializes the inspection plan from the specified node.
		/// </summary>
		/// <param name="rootNode">The node.</param>
		/// <param name="piWebSettings"></param>
		public void Deserialize(IReadableNode rootNode, out PiWebSettings piWebSettings) {
			// Resets the model, then reads known child nodes in any order and ignores the others;
			// piWebSettings stays null without a settings node. The tree is read only after all
			// nodes, so the attribute table is ready, between ItemsFetching and ItemsFetched
			// events. The model stays disconnected because Reset cleared the flag and no service
			// is created.
			Reset();
			piWebSettings = null;

			var attributeTable = (KeyValuePair<object, List<AttributeValue>>[])null;

			var inspectionPlanStream = (Stream)null;
			foreach (var node in rootNode.ReadNodes()) {
				switch (node.Name) {
					case "Connection":
						_Connection = DatabaseConnectionSerializer.Deserialize(node.ReadNodes("DatabaseConnection").FirstOrDefault());
						break;
					case "Configuration":
						var soapConfiguration = node.ReadRawData(entry => entry.GetSerializedObjectStream().GetObject<DataService.Soap.Configuration>());
						_Configuration = soapConfiguration.ToRest();
						break;
					case "ServiceInformation":
						_ServiceInformation = node.ReadRawData(entry => entry.GetSerializedObjectStream().GetObject<DataService.Soap.ServiceInformation>()).ToRest();
						break;
					case "Catalogues":
						var soapCatalogs = node.ReadRawData(entry => entry.GetSerializedObjectStream().GetObject<List<DataService.Soap.Catalog>>());
						_Catalogs = new CatalogCollection(soapCatalogs.Select(p => p.ToRest()));
						break;
					case "InspectionPlanStructure":
						inspectionPlanStream = node.ReadRawData().GetSerializedObjectStream();
						break;
					case "PiWebSettings":
						// Settings are stored as a JSON string and read back with Json.NET.
						piWebSettings = JsonConvert.DeserializeObject<PiWebSettings>(node.ReadStringElement());
						break;
					case "Attributes":
						var attributeGetWatch = Stopwatch.StartNew();
						try {
							var serializableAttributeTable = node.ReadRawData(entry => {
								var formatter = new BinaryFormatter {
								                                    	Binder = new CompatibilityBinaryFormatterBinder()
								                                    };
								return (object[])formatter.Deserialize(entry.GetSerializedObjectStream());
							});

							// Each table value is paired with an empty list and keeps its array
							// position; the pairs are handed to
							// InspectionPlanModelItem.Deserialize. A table that fails to load is
							// replaced by an empty one and only logged.
							attributeTable = new KeyValuePair<object, List<AttributeValue>>[serializableAttributeTable.Length];
							for (var i = 0; i < serializableAttributeTable.Length; i++) {
								var value = serializableAttributeTable[i];
								if (value is InspectionPlanSerializationCatalogEntry entry) {
									value = entry.ToCatalogEntry();
								}

								attributeTable[i] = new KeyValuePair<object, List<AttributeValue>>(value, new List<AttributeValue>());
							}
						} catch (Exception ex) {
							Log.Error("Could not deserialize raw data for the inspection plan:\r\n" + ex.Message, ex);
							attributeTable = new KeyValuePair<object, List<AttributeValue>>[0];
						}

						Log.Debug("Attribute table deserialized after " + attributeGetWatch.ElapsedMilliseconds + " ms.");

						break;
					case nameof(UseHistory):
						UseHistory = node.ReadBooleanElement();
						break;
				}
			}

			RaiseItemsFetching(new PathEventArgs(PathInformation.Root));

			// Structure stored under a node version inside the range checked below is not read,
			// and the empty root from Reset stays in place.
			if (inspectionPlanStream != null && inspectionPlanStream.CanRead) {
				// Version badge 6.4.0.21185, is the last release version without reusing internal uuids
				// Version badge 6.4.0.24342, is the last release version having the first implementation for supporting reusing internal uuids
				// currently (6.8.1.29130) there is no way to convert  inspection plan serialisation to newer version
				if ((rootNode.Version >= new Version(6, 4, 0, 21185)) &&
				    (rootNode.Version < new Version(6, 4, 0, 24342))) {
					// Root item has been refetched, nothing to deserialize. Or wrong version of rawdata has been read
				} else {
					var deserializeWatch = Stopwatch.StartNew();
					_RootItem = InspectionPlanModelItem.Deserialize(Deserializer.CreateXmlStreamDeserializer(inspectionPlanStream), this, PathInformation.Root, attributeTable);
					Log.Debug("Inspection plan structure deserialized after " + deserializeWatch.ElapsedMilliseconds + " ms.");
					// The cache is cleared and then filled by CheckForUuidCollisions from the
					// freshly read tree.
					_Cache.Clear();
					// The non-short-circuit operator makes all three checks run; each repairs the
					// tree by clearing children, and the cache is rebuilt when any of them changed
					// something.
					if (CheckForMultipleRootParts() | CheckForUuidCollisions() | CheckForInvalidChildrenFetchState()) {
						UpdateCachedPaths();
					}

					Log.Debug("AddPath after " + deserializeWatch.ElapsedMilliseconds + " ms.");
				}
			}

			RaiseItemsFetched(new PathEventArgs(PathInformation.Root));
		}

		/// <summary>
		/// Treats the tree as corrupt when a loaded item has an empty name, an empty path element
		/// or a root path; the walk stops at the first such item and all root children are cleared.
		/// </summary>
		private bool CheckForMultipleRootParts() {
			var corruptCache = false;
			foreach (InspectionPlanModelItem child in EnumerateDescendants(_RootItem.Path, EnumerationMode.AllDepthFirst, false)) {
				corruptCache = string.IsNullOrEmpty(child.Name);
				foreach (var pathElement in child.Path) {
					corruptCache = corruptCache || child.Path.IsRoot || string.IsNullOrEmpty(pathElement.Value);
				}

				if (corruptCache) {
					break;
				}
			}

			if (corruptCache) {
				_RootItem.ClearChildren();
			}

			return corruptCache;
		}

		/// <summary>
		/// Walks parts below the connection root breadth-first. A part not marked fetched but
		/// holding children is recorded; when a fetched part is met, its recorded ancestors up to
		/// the connection root are marked fetched and unrecorded, stopping at the first one not
		/// recorded. Parts still recorded at the end lose their children so they are fetched again.
		/// Example: unfetched /A/ with fetched child /A/B/ ends with /A/ marked fetched.
		/// </summary>
		private bool CheckForInvalidChildrenFetchState() {
			var refetchTree = false;
			var incompleteItemParentPaths = new HashSet<PathInformation>();

			foreach (InspectionPlanModelItem child in
				EnumerateDescendants(Connection?.RootPart ?? PathInformation.Root, EnumerationMode.AllBreadthFirst, false)) {
				if (child.Type == InspectionPlanEntity.Part) {
					if (child.ChildrenFetched) {
						var parent = child.Parent;
						while (parent != null && parent.Path.Count > (Connection?.RootPart ?? PathInformation.Root).Count) {
							if (!incompleteItemParentPaths.Contains(parent.Path)) {
								break;
							}

							((InspectionPlanModelItem)parent).ChildrenFetched = true;
							incompleteItemParentPaths.Remove(parent.Path);
							parent = parent.Parent;
						}
					} else {
						if (child.ChildCount > 0) {
							incompleteItemParentPaths.Add(child.Path);
						}
					}
				}
			}

			foreach (var parentPath in incompleteItemParentPaths) {
				var parentItem = GetModelItem(parentPath, false);
				if (parentItem != null) {
					parentItem.ClearChildren();
					refetchTree = true;
				}
			}

			return refetchTree;
		}

		// Refetch the full model if there are collisions which could happen through insufficient serialization/deserialization in previous versions
		private bool CheckForUuidCollisions() {
			// Fills _Cache with every loaded item whose uuid appears first. An item with
			// Guid.Empty, or one sharing a uuid with an earlier item, marks the parent part of
			// each involved item; those parents lose their children so they are refetched.
			var refetchTree = false;
			var pathsToReRead = new HashSet<PathInformation>();

			foreach (var child in EnumerateDescendants(_RootItem.Path, EnumerationMode.AllDepthFirst, false)) {
				if (child.Uuid == Guid.Empty) {
					pathsToReRead.Add(child.Path.ParentPartPath);
					continue;
				}

				if (!_Cache.TryGetValue(child.Uuid, out var cachedItem)) {
					// Add item to cache
					_Cache.Add((InspectionPlanModelItem)child);
				} else {
					// This means a repeated reference to the same uuid! => refetch both parts
					pathsToReRead.Add(child.Path.ParentPartPath);
					pathsToReRead.Add(cachedItem.Path.ParentPartPath);
				}
			}

			foreach (var path in pathsToReRead) {
				var parentItem = GetModelItem(path, false);
				if (parentItem != null) {
					parentItem.ClearChildren();
					refetchTree = true;
				}
			}

			return refetchTree;
		}

		/// <summary>
		/// Binds the attribute table's types for BinaryFormatter: the listed names map to the two
		/// nested copy classes, and otherwise only primitives, string, DateTime and the holder type
		/// used for DBNull.Value are accepted. Any other type throws SerializationException, which
		/// Deserialize turns into an empty table.
		/// </summary>
		private class CompatibilityBinaryFormatterBinder : SerializationBinder {
			public override Type BindToType(string assemblyName, string typeName) {
				switch (typeName) {
					case "DataService.CatalogueEntry":
					case "QdbDataService.CatalogueEntry":
					case "Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanModel.InspectionPlanModel+InspectionPlanSerializationCatalogEntry":
					case "Zenlelio.WELVIREL.PiWeb.InspectionPlan.InspectionPlanModel+InspectionPlanSerializationCatalogEntry":
						return typeof(InspectionPlanSerializationCatalogEntry);

					case "DataService.Attribute":
					case "QdbDataService.Attribute":
					case "Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanModel.InspectionPlanModel+InspectionPlanSerializationAttribute":
					case "Zenlelio.WELVIREL.PiWeb.InspectionPlan.InspectionPlanModel+InspectionPlanSerializationAttribute":
						return typeof(InspectionPlanSerializationAttribute);
					default:
						// DBNull.Value, the table's first entry, comes as a UnitySerializationHolder
						var type = Type.GetType(typeName);
						// Type.GetType resolves the name without the given assembly name, so only
						// types it can find by type name alone pass this check.
						if (type != null && (type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || typeName == "System.UnitySerializationHolder")) {
							return type;
						}

						throw new SerializationException("The attribute table holds the unexpected type " + typeName + ".");
				}
			}
		}

		#endregion

		#region Dispose pattern

		/// <summary>
		/// Runs once; later calls return at once. The raw data model and database service are
		/// released only on the Dispose path, not from the finalizer, which passes false.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (_Disposed) {
				return;
			}

			if (disposing) {
				_RawDataModel = null;
				_DatabaseService?.Dispose();
			}

			_Disposed = true;
			base.Dispose(disposing);
		}

		~InspectionPlanModel() {
			Dispose(false);
		}

		#endregion
	}
}
