/*
 * Wraps a base inspection plan model and filters what it exposes. Lookups, connection,
 * configuration and fetch calls pass straight through. Child and descendant queries drop entities
 * that fail the subclass's IsVisible test, lie outside RootPart, or are not parts when
 * ShowPartsOnly is set. A part counts as visible if it passes IsVisible, if HideFilteredItems is
 * off, or if any descendant passes. Results for parts are cached in _PartVisibility under a lock
 * on the dictionary itself. The cache is cleared on Changed and AttributesChanged events and
 * pruned per path on item change and fetch events.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading.Tasks;
	using Api.Common.Client;
	using Api.Common.Data;
	using Api.DataService.Rest;
	using Common.Collections;
	using Connection.Models;
	using DataService.Rest;
	using RawData;

	public abstract class AbstractFilteringInspectionPlanModel : DecoratedInspectionPlanModel
	{
		bool _HideFilteredItems;

		/// <summary>
		/// Cache of visibility keyed by path, shared across threads, so every read and write locks
		/// it. A visible non-part entity also writes true for each ancestor path above it.
		/// </summary>
		Dictionary<PathInformation, bool> _PartVisibility = new Dictionary<PathInformation, bool>();

		/// <summary>
		/// Null means no root restriction: IsBelowRootPart then accepts every entity.
		/// </summary>
		protected PathInformation RootPart { get; set; }

		protected abstract bool IsVisible(IInspectionPlanEntity entity);

		protected AbstractFilteringInspectionPlanModel(IAbstractInspectionPlanModel baseModel)
			: base(baseModel)
		{
			lock (_PartVisibility)
			{
				_PartVisibility.Clear();
			}
		}

		public override RawDataModel RawDataModel { get { return BaseModel.RawDataModel; } }
		public override bool IsConnected { get { return BaseModel.IsConnected; } }
		public override IInspectionPlanEntity this[PathInformation path] { get { return BaseModel[path]; } }
		public override IInspectionPlanEntity this[PathInformation path, DateTime date] { get { return BaseModel[path, date]; } }
		public override IInspectionPlanEntity this[Guid uuid] { get { return BaseModel[uuid]; } }
		public override IInspectionPlanEntity this[Guid uuid, DateTime date] { get { return BaseModel[uuid, date]; } }
		public override DatabaseConnection Connection { get { return BaseModel.Connection; } }

		public override bool UseHistory
		{
			get { return BaseModel.UseHistory; }
			set { BaseModel.UseHistory = value; }
		}

		/// <summary>
		/// When set, only Part entities pass GetChildren and EnumerateDescendants.
		/// </summary>
		public bool ShowPartsOnly { get; set; }

		/// <summary>
		/// Null or empty means no restriction. Otherwise an entity passes GetChildren only if it
		/// lies above or below one of these paths. EnumerateDescendants does not apply this check.
		/// </summary>
		public PathInformation[] PathRestrictions { get; set; }

		public override InspectionPlanEntityComparer Comparer
		{
			get { return BaseModel.Comparer; }
			set { BaseModel.Comparer = value; }
		}

		public override Api.DataService.Rest.Configuration Configuration { get { return BaseModel.Configuration; } }
		public override CatalogCollection Catalogs { get { return BaseModel.Catalogs; } }
		public override ServiceInformation ServiceInformation { get { return BaseModel.ServiceInformation; } }
		public override InterfaceVersionRange InterfaceVersionRange { get { return BaseModel.InterfaceVersionRange; } }
		/// <summary>
		/// The base model is the single child model.
		/// </summary>
		public override IAbstractInspectionPlanModel[] ChildModels { get { return new[] { BaseModel }; } }

		public bool HideFilteredItems
		{
			get => _HideFilteredItems; set
			{
				if (value != _HideFilteredItems)
				{
					_HideFilteredItems = value;

					// The event path is the connection's root part when one is set, otherwise the
					// global root.
					var path = (BaseModel.Connection != null) && BaseModel.Connection.RootPart != null
						? BaseModel.Connection.RootPart
						: PathInformation.Root;

					// Clears the whole cache and raises ItemsFetched, so listeners query again
					// under the new setting.
					OnItemsFetched(new PathEventArgs(path));
				}
			}
		}

		public override void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler)
			=> BaseModel.Connect(connection, loginRequestHandler);

		public override void Disconnect()
			=> BaseModel.Disconnect();

		public override bool IsCurrent(PathInformation path, uint version, DateTime timeStamp)
			=> BaseModel.IsCurrent(path, version, timeStamp);

		bool IsVisibleInternal(IInspectionPlanEntity entity)
		{
			// Combines cached visibility, the parts-only switch and PathRestrictions. For example,
			// with restriction /a and entity /a/b, entity.Path.IsBelow(path) holds, so the entity
			// passes.
			if ((CheckVisible(entity) && ((ShowPartsOnly && (entity.Type == InspectionPlanEntity.Part)) || !ShowPartsOnly)))
			{
				return PathRestrictions.IsNullOrEmpty() || PathRestrictions.Any(path => path.IsBelow(entity.Path) || entity.Path.IsBelow(path));
			}

			return false;
		}

		public override IInspectionPlanEntity[] GetChildren(PathInformation parentPath, bool sorted)
			=> BaseModel.GetChildren(parentPath, sorted).Where(IsVisibleInternal).ToArray();

		public override async Task<IInspectionPlanEntity[]> GetChildrenAsync(PathInformation parentPath, bool sorted)
			=> (await BaseModel.GetChildrenAsync(parentPath, sorted).ConfigureAwait(false)).Where(IsVisibleInternal).ToArray();

		public override InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath)
		{
			// A disconnected model or a hidden parent reports no children. The root always reports
			// children without asking the base model.
			if (!IsConnected || !CheckVisible(this[parentPath])) return InspectionPlanEntityChildrenState.HasNoChildren;
			if (parentPath.IsRoot) return InspectionPlanEntityChildrenState.HasChildren;

			var hasChildren = BaseModel.HasChildren(parentPath);
			// With ShowPartsOnly set, measurements report no children. Other entities are checked
			// by fetching the filtered child list and looking for at least one entry.
			if (ShowPartsOnly && hasChildren == InspectionPlanEntityChildrenState.HasChildren)
			{
				var entity = BaseModel[parentPath];
				if (entity != null && entity.Type == InspectionPlanEntity.Measurement)
				{
					hasChildren = InspectionPlanEntityChildrenState.HasNoChildren;
				}
				else
				{
					if (GetChildren(parentPath, false).FirstOrDefault() != null)
						hasChildren = InspectionPlanEntityChildrenState.HasChildren;
					else
						hasChildren = InspectionPlanEntityChildrenState.HasNoChildren;
				}
			}

			return hasChildren;
		}

		public override IEnumerable<IInspectionPlanEntity> EnumerateDescendants(PathInformation parentPath, EnumerationMode mode, bool sorted, bool includeParent = false)
			=> BaseModel.EnumerateDescendants(parentPath, mode, sorted, includeParent).Where(entity => (CheckVisible(entity) && ((ShowPartsOnly && (entity.Type == InspectionPlanEntity.Part)) || !ShowPartsOnly)));

		public override void FetchAll(CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths)
			=> BaseModel.FetchAll(e, recursive, paths);

		public override Task RefreshCatalogues()
			=> BaseModel.RefreshCatalogues();

		public override void FetchHistory(IEnumerable<PathInformation> paths)
			=> BaseModel.FetchHistory(paths);

		protected override void OnChanged(object sender, EventArgs e)
		{
			lock (_PartVisibility)
			{
				_PartVisibility.Clear();
			}

			base.OnChanged(sender, e);
		}

		protected override void OnAttributesChanged(object sender, AttributeEventArgs e)
		{
			lock (_PartVisibility)
			{
				_PartVisibility.Clear();
			}

			base.OnAttributesChanged(sender, e);
		}

		/// <summary>
		/// The cache is pruned before the base handler forwards the event, so listeners that query
		/// again get fresh results.
		/// </summary>
		protected override void OnItemsChanged(object sender, PathEventArgs e)
		{
			MarkDirty(e.Paths);

			base.OnItemsChanged(sender, e);
		}

		protected override void OnItemsFetched(object sender, PathEventArgs e)
		{
			MarkDirty(e.Paths);

			base.OnItemsFetched(sender, e);
		}

		/// <summary>
		/// A root path clears everything; any other path prunes only the affected entries.
		/// </summary>
		protected void MarkDirty(PathInformation path)
		{
			if (path.IsRoot)
			{
				lock (_PartVisibility)
				{
					_PartVisibility.Clear();
				}
			}
			else
			{
				MarkDirty(new[] { path });
			}
		}

		void MarkDirty(IEnumerable<PathInformation> paths)
		{
			lock (_PartVisibility)
			{
				// An empty cache has nothing to prune.
				if (_PartVisibility.Count == 0) return;

				// The snapshot lets entries be removed from the dictionary after the keep set is
				// built.
				var lastCache = _PartVisibility.ToArray();
				var partsToKeep = new HashSet<PathInformation>(_PartVisibility.Keys);

				// For each parent part of the changed paths, drops that part, everything below it,
				// and each ancestor up to the root. For example, a change under part /a/b/c
				// removes /a/b/c, its descendants, /a/b and /a, because a child's visibility feeds
				// its ancestors.
				foreach (var partPath in paths.FindParentParts().Distinct())
				{
					partsToKeep.RemoveWhere(p => p == partPath || p.IsBelow(partPath));

					var currentPath = partPath.ParentPath;
					while (!currentPath.IsRoot)
					{
						partsToKeep.Remove(currentPath);
						currentPath = currentPath.ParentPath;
					}
					
				}

				foreach (var entry in lastCache.Where(i => !partsToKeep.Contains(i.Key))) _PartVisibility.Remove(entry.Key);
			}
		}

		/// <summary>
		/// True when there is no RootPart or the entity is the root. Otherwise true if the entity
		/// is below RootPart, or is an ancestor of RootPart whose common parent part with it is not
		/// the root.
		/// </summary>
		bool IsBelowRootPart(IInspectionPlanEntity entity)
		{
			var isBelow = false;
			if (RootPart != null && !entity.Path.IsRoot)
			{
				if (entity.Path.IsBelow(RootPart))
				{
					isBelow = true;
				}
				else if (new[] { RootPart, entity.Path }.FindCommonParentPart() != PathInformation.Root && RootPart.IsBelow(entity.Path))
				{
					isBelow = true;
				}
			}
			else
			{
				isBelow = true;
			}

			return isBelow;
		}

		bool CheckVisible(IInspectionPlanEntity entity)
		{
			if (entity == null || !IsBelowRootPart(entity)) return false;

			bool isVisible;
			bool isCached;

			lock (_PartVisibility)
			{
				isCached = _PartVisibility.TryGetValue(entity.Path, out isVisible);
			}

			// Non-part entities are always recomputed; parts are recomputed only on a cache miss.
			// The descendant search walks the base model's whole subtree breadth-first, which can
			// be costly on large plans.
			if (entity.Type != InspectionPlanEntity.Part || !isCached)
			{
				isVisible = IsVisible(entity) || (!HideFilteredItems && (entity.Type == InspectionPlanEntity.Part));
				if (!isVisible)
				{
					isVisible = BaseModel.EnumerateDescendants(entity.Path, EnumerationMode.AllBreadthFirst, false).Any(IsVisible);
				}

				lock (_PartVisibility)
				{
					// Parts cache their result either way. A visible non-part marks every ancestor
					// path true, starting at its nearest parent part.
					if (entity.Type == InspectionPlanEntity.Part)
					{
						_PartVisibility[entity.Path] = isVisible;
					}
					else if (isVisible)
					{
						var parentPath = entity.Path.ParentPartPath;
						while (!parentPath.IsRoot)
						{
							_PartVisibility[parentPath] = true;
							parentPath = parentPath.ParentPath;
						}
					}
				}
			}

			return isVisible;
		}

		/// <summary>
		/// Clears the whole cache instead of pruning, then raises ItemsFetched directly.
		/// </summary>
		protected void OnItemsFetched(PathEventArgs e)
		{
			lock (_PartVisibility)
			{
				_PartVisibility.Clear();
			}

			RaiseItemsFetched(e);
		}
	}
}
