/*
 * Keeps an in-memory set of inspection plan entities that can be looked up by path or uuid, and
 * builds a parent-to-children table from it only when a child or descendant query needs one. Every
 * change (Add, RefillCache, Remove, Rename, Move, Clear, or a new Comparer) first updates the
 * cache and then sets the table to null under _ParentChildTableLock. The next read through
 * ParentChildTable rebuilds the table from a snapshot of the cache, with each child list sorted by
 * Comparer. GetChildren, HasChildren and the descendant walks all read that table, while
 * enumeration and Count go straight to the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class CachingInspectionPlanModelHelper : IEnumerable<SimpleInspectionPlanEntity>
	{
		/// <summary>
		/// Shared empty result for unknown parents, so every caller that gets no children receives
		/// this same instance.
		/// </summary>
		private static readonly IInspectionPlanEntity[] EmptyInspectionPlanEntityList = new IInspectionPlanEntity[0];
		private readonly InspectionPlanModelCache<SimpleInspectionPlanEntity> _Cache = new InspectionPlanModelCache<SimpleInspectionPlanEntity>();
		private readonly object _ParentChildTableLock = new object();
		/// <summary>
		/// Null means out of date. Keys are parent paths, and a parent only gets a key once it has
		/// at least one child.
		/// </summary>
		private Dictionary<PathInformation, List<SimpleInspectionPlanEntity>> _ParentChildTable;

		#region properties

		public IInspectionPlanEntity this[PathInformation path]
		{
			get
			{
				SimpleInspectionPlanEntity entity = null;

				// A null path yields null without querying the cache.
				if (path != null)
				{
					_Cache.TryGetValue(path, out entity);
				}

				return entity;
			}
		}

		/// <summary>
		/// Finds the entity by path, then asks that entity's own DateTime indexer for the version
		/// at the date. The result is null when the path is unknown.
		/// </summary>
		public IInspectionPlanEntity this[PathInformation path, DateTime date] { get { return this[path]?[date]; } }

		public IInspectionPlanEntity this[Guid uuid]
		{
			get
			{
				_Cache.TryGetValue(uuid, out var entity);
				return entity;
			}
		}

		public IInspectionPlanEntity this[Guid uuid, DateTime date] { get { return this[uuid]?[date]; } }

		public int Count { get { return _Cache.Count; } }

		private InspectionPlanEntityComparer _Comparer = new InspectionPlanEntityComparer();

		/// <summary>
		/// Setting a comparer drops the table, so the next read re-sorts every child list in the
		/// new order.
		/// </summary>
		public InspectionPlanEntityComparer Comparer
		{
			get { return _Comparer; }
			set
			{
				_Comparer = value;
				lock (_ParentChildTableLock) _ParentChildTable = null;
			}
		}

		/// <summary>
		/// The lock makes sure only one thread rebuilds the table at a time. Callers use the
		/// returned dictionary after the lock is released, which works because changes replace the
		/// table instead of editing it.
		/// </summary>
		private Dictionary<PathInformation, List<SimpleInspectionPlanEntity>> ParentChildTable
		{
			get
			{
				lock (_ParentChildTableLock)
				{
					UpdateTables();

					return _ParentChildTable;
				}
			}
		}

		#endregion

		#region methods

		public void Add(SimpleInspectionPlanEntity entity)
		{
			_Cache.Add(entity);
			lock (_ParentChildTableLock) _ParentChildTable = null;
		}

		public void RefillCache(IEnumerable<SimpleInspectionPlanEntity> entities)
		{
			_Cache.RefillWithRange(entities);
			lock (_ParentChildTableLock) _ParentChildTable = null;
		}

		public void Remove(PathInformation path)
		{
			_Cache.Remove(path);
			lock (_ParentChildTableLock) _ParentChildTable = null;
		}

		/// <summary>
		/// Keeps the parent and element type and swaps only the last name, so /a/b renamed to c
		/// becomes /a/c.
		/// </summary>
		public void Rename(PathInformation path, string newName)
		{
			Rename(path, path.ParentPath + new PathElement(path.Type, newName));
		}

		/// <summary>
		/// The target must already be cached. The moved entity keeps its last path element, so
		/// moving /a/b to /x gives /x/b.
		/// </summary>
		public void Move(PathInformation path, PathInformation target)
		{
			if (this[target] == null)
			{
				throw new InvalidOperationException(string.Format("Unable to perform move operation: The target path {0} does not exist.", target));
			}

			Rename(path, target + path[path.Count - 1]);
		}

		/// <summary>
		/// Refuses to run if newPath is already taken. Each selected entity is re-added as a copy
		/// whose old path prefix is replaced by newPath, so /a/b/c under a rename from /a/b to /a/d
		/// becomes /a/d/c.
		/// </summary>
		private void Rename(PathInformation path, PathInformation newPath)
		{
			if (this[newPath] != null)
			{
				throw new InvalidOperationException(string.Format("Unable to perform rename operation: An element with path {0} already exists.", newPath));
			}

			// ToArray takes the snapshot before Remove changes the cache that Where would
			// otherwise still be reading.
			SimpleInspectionPlanEntity[] entitiesToMove = _Cache.Where(i => i.Path.IsBelow(path)).ToArray();
			_Cache.Remove(path);

			foreach (SimpleInspectionPlanEntity entity in entitiesToMove)
			{
				PathInformation newEntityPath = newPath + entity.Path.RelativeTo(path);
				_Cache.Add(new SimpleInspectionPlanEntity(entity, newEntityPath));
			}

			lock (_ParentChildTableLock) _ParentChildTable = null;
		}

		public void Clear()
		{
			_Cache.Clear();
			lock (_ParentChildTableLock) _ParentChildTable = null;
		}

		/// <summary>
		/// Children come back in Comparer order, and the filter only drops items without reordering
		/// them. A parent with no entry returns the shared empty array.
		/// </summary>
		public IInspectionPlanEntity[] GetChildren(PathInformation parentPath, Func<IInspectionPlanEntity, bool> filter = null)
		{
			if (ParentChildTable.TryGetValue(parentPath, out List<SimpleInspectionPlanEntity> childEntities))
			{
				return filter == null ? childEntities.OfType<IInspectionPlanEntity>().ToArray() : childEntities.Where(filter).ToArray();
			}

			return EmptyInspectionPlanEntityList;
		}

		public InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath)
		{
			// The table only holds parents that have children, so a missing key alone means there
			// are none.
			if (!ParentChildTable.ContainsKey(parentPath))
			{
				return InspectionPlanEntityChildrenState.HasNoChildren;
			}

			return InspectionPlanEntityChildrenState.HasChildren;
		}

		public IEnumerable<IInspectionPlanEntity> EnumerateDescendants(PathInformation parentPath, EnumerationMode mode, bool includeParent = false)
		{
			IInspectionPlanEntity parent = this[parentPath];

			// A path that has children but no cached entity of its own is still walked. Only when
			// both the entity and the children are missing is the result empty.
			if (parent == null && !ParentChildTable.ContainsKey(parentPath))
			{
				return EmptyInspectionPlanEntityList;
			}

			var descendants = InternalEnumerateDescendants(parentPath, mode);

			// The parent is put in front only when its entity exists, even if includeParent is
			// true.
			return includeParent && parent != null ? new[] { parent }.Concat(descendants) : descendants;
		}

		/// <summary>
		/// Parts and Characteristics walk the whole subtree and only choose what to yield. The
		/// Child modes look at direct children only. OwnedCharacteristics narrows the walk itself.
		/// </summary>
		private IEnumerable<IInspectionPlanEntity> InternalEnumerateDescendants(PathInformation parentPath, EnumerationMode mode)
		{
			switch (mode)
			{
				case EnumerationMode.AllBreadthFirst:
					return EnumerateDescendantsBreadthFirst(parentPath);
				case EnumerationMode.AllDepthFirst:
					return EnumerateDescendantsDepthFirst(parentPath);
				case EnumerationMode.Parts:
					return EnumerateDescendantsDepthFirst(parentPath, i => i.IsPart());
				case EnumerationMode.ChildParts:
					return GetChildren(parentPath).Where(i => i.IsPart());
				case EnumerationMode.ChildCharacteristics:
					return GetChildren(parentPath).Where(i => i.IsCharacteristic());
				case EnumerationMode.Characteristics:
					return EnumerateDescendantsDepthFirst(parentPath, i => i.IsCharacteristic());
				case EnumerationMode.OwnedCharacteristics:
					return EnumerateOwnedCharacteristicsDepthFirst(parentPath, i => i.IsCharacteristic());
				default:
					return EmptyInspectionPlanEntityList;
			}
		}

		/// <summary>
		/// Level order: every child of one entity comes out, in Comparer order, before any
		/// grandchild.
		/// </summary>
		private IEnumerable<IInspectionPlanEntity> EnumerateDescendantsBreadthFirst(PathInformation parentPath)
		{
			Queue<IInspectionPlanEntity> items = new Queue<IInspectionPlanEntity>(GetChildren(parentPath));

			while (items.Count > 0)
			{
				IInspectionPlanEntity item = items.Dequeue();
				yield return item;

				foreach (IInspectionPlanEntity child in GetChildren(item.Path))
				{
					items.Enqueue(child);
				}
			}
		}

		/// <summary>
		/// Children are pushed in Comparer order and so come off the stack in reverse. The filter
		/// only decides what is yielded, and the walk still goes through items that fail it, so
		/// characteristics below a sub-part are reached.
		/// </summary>
		private IEnumerable<IInspectionPlanEntity> EnumerateDescendantsDepthFirst(PathInformation parentPath, Func<IInspectionPlanEntity, bool> filter = null)
		{
			Stack<IInspectionPlanEntity> items = new Stack<IInspectionPlanEntity>(GetChildren(parentPath));

			while (items.Count > 0)
			{
				IInspectionPlanEntity item = items.Pop();

				if (filter == null || filter(item))
				{
					yield return item;
				}

				foreach (IInspectionPlanEntity child in GetChildren(item.Path))
				{
					items.Push(child);
				}
			}
		}

		/// <summary>
		/// Yields nothing unless parentPath is a part. Because the filter is applied to each child
		/// list, the walk only descends through matching items, and anything below a child that
		/// fails the filter is never reached.
		/// </summary>
		private IEnumerable<IInspectionPlanEntity> EnumerateOwnedCharacteristicsDepthFirst(PathInformation parentPath, Func<IInspectionPlanEntity, bool> filter = null)
		{
			if (parentPath.Type != InspectionPlanEntity.Part)
			{
				yield break;
			}

			Stack<IInspectionPlanEntity> items = new Stack<IInspectionPlanEntity>(GetChildren(parentPath, filter));

			while (items.Count > 0)
			{
				IInspectionPlanEntity item = items.Pop();

				yield return item;

				foreach (IInspectionPlanEntity child in GetChildren(item.Path, filter))
				{
					items.Push(child);
				}
			}
		}

		/// <summary>
		/// Runs only under _ParentChildTableLock, through the ParentChildTable getter. It returns
		/// at once when a table already exists.
		/// </summary>
		private void UpdateTables()
		{
			if (_ParentChildTable != null)
			{
				return;
			}

			Dictionary<PathInformation, List<SimpleInspectionPlanEntity>> parentChildTable = new Dictionary<PathInformation, List<SimpleInspectionPlanEntity>>();
			// Copies the cache into a list first, so the loop iterates over a fixed list instead
			// of the live cache.
			List<SimpleInspectionPlanEntity> cacheCopy = new List<SimpleInspectionPlanEntity>(_Cache);

			foreach (SimpleInspectionPlanEntity entity in cacheCopy)
			{
				// Root entities have no parent path and never appear as anyone's child.
				if (entity.Path.IsRoot)
				{
					continue;
				}

				PathInformation parentPath = entity.Path.ParentPath;

				List<SimpleInspectionPlanEntity> childEntities;

				if (parentChildTable.ContainsKey(parentPath))
				{
					childEntities = parentChildTable[parentPath];
				}
				else
				{
					childEntities = new List<SimpleInspectionPlanEntity>();
					parentChildTable[parentPath] = childEntities;
				}

				childEntities.Add(entity);
			}

			foreach (List<SimpleInspectionPlanEntity> childEntities in parentChildTable.Values)
			{
				childEntities.Sort(Comparer);
			}

			// The table is stored only after it is fully built and sorted, so a half-filled table
			// is never kept.
			_ParentChildTable = parentChildTable;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Enumerates the cache itself, not the table, in whatever order the cache yields.
		/// </summary>
		public IEnumerator<SimpleInspectionPlanEntity> GetEnumerator()
		{
			return _Cache.GetEnumerator();
		}

		#endregion
	}
}
