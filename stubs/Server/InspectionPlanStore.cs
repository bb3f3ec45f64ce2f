// Part of the stand-in for the PiWeb server (outside code): its inspection plan, written from the callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Server
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>
	/// The parts and characteristics of a server by path and uuid, each with its older versions. The root part (path
	/// "/", empty uuid) always exists. Every member takes the server's lock; what goes in and out is copied.
	/// </summary>
	internal sealed class InspectionPlanStore
	{
		private readonly InMemoryServer _Server;
		private readonly Dictionary<Guid, StoredEntity> _ByUuid = new Dictionary<Guid, StoredEntity>();
		private readonly Dictionary<PathInformation, StoredEntity> _ByPath = new Dictionary<PathInformation, StoredEntity>();

		public InspectionPlanStore(InMemoryServer server)
		{
			_Server = server;
			var now = server.Now();
			Add(new StoredEntity(new InspectionPlanPart { Uuid = Guid.Empty, Path = PathInformation.Root, Timestamp = now, CharChangeDate = now }));
		}

		/// <summary>
		/// The parts below each start (the parts with <paramref name="uuids"/> if given, else <paramref name="path"/> or
		/// the root), the start included, down to <paramref name="depth"/> levels (default 1).
		/// </summary>
		public InspectionPlanPart[] GetParts(PathInformation path, Guid[] uuids, ushort? depth, AttributeSelector selector, bool withHistory)
		{
			lock (_Server.Lock)
			{
				var starts = uuids != null
					? uuids.Select(u => _ByUuid.TryGetValue(u, out var e) ? e : null).Where(e => e?.Current is InspectionPlanPart).Select(e => e.Current.Path)
					: new[] { path ?? PathInformation.Root }.Where(p => _ByPath.TryGetValue(p, out var e) && e.Current is InspectionPlanPart);
				return Find<InspectionPlanPart>(starts.ToArray(), depth ?? 1, true, selector, withHistory);
			}
		}

		/// <summary>The characteristics below <paramref name="path"/> (default the root), down to <paramref name="depth"/> levels (default all), below sub parts too.</summary>
		public InspectionPlanCharacteristic[] GetCharacteristics(PathInformation path, ushort? depth, AttributeSelector selector, bool withHistory)
		{
			lock (_Server.Lock)
			{
				var start = path ?? PathInformation.Root;
				var starts = _ByPath.ContainsKey(start) ? new[] { start } : new PathInformation[0];
				return Find<InspectionPlanCharacteristic>(starts, depth ?? int.MaxValue, false, selector, withHistory);
			}
		}

		/// <summary>The entities of kind <typeparamref name="T"/> among <paramref name="uuids"/>; unknown uuids are left out.</summary>
		public T[] GetByUuids<T>(Guid[] uuids, AttributeSelector selector, bool withHistory) where T : InspectionPlanBase
		{
			if (uuids == null)
				throw new ArgumentNullException(nameof(uuids));
			lock (_Server.Lock)
			{
				return uuids.Distinct()
					.Select(u => _ByUuid.TryGetValue(u, out var e) ? e : null)
					.Where(e => e?.Current is T)
					.Select(e => (T)e.ToResult(selector, withHistory))
					.ToArray();
			}
		}

		/// <summary>Adds new entities; their parents must exist (or come earlier in the same call), paths and uuids must be free.</summary>
		public void Create(InspectionPlanBase[] entities)
		{
			if (entities == null)
				throw new ArgumentNullException(nameof(entities));
			lock (_Server.Lock)
			{
				foreach (var entity in entities.Where(e => e != null).OrderBy(e => e.Path?.Count ?? 0))
				{
					CheckPath(entity, entity.Path);
					if (_ByPath.ContainsKey(entity.Path))
						throw new InvalidOperationException($"An entity with the path '{entity.Path}' exists already.");
					if (entity.Uuid != Guid.Empty && _ByUuid.ContainsKey(entity.Uuid))
						throw new InvalidOperationException($"An entity with the uuid {entity.Uuid} exists already.");

					var now = _Server.Now();
					var stored = DtoCopy.Copy(entity);
					stored.Uuid = entity.Uuid == Guid.Empty ? Guid.NewGuid() : entity.Uuid;
					stored.Version = 0;
					stored.Timestamp = now;
					if (stored is InspectionPlanPart part)
						part.CharChangeDate = now;
					Add(new StoredEntity(stored));
					TouchOwner(stored, now);
				}
			}
		}

		/// <summary>
		/// Writes new values of existing entities (found by uuid). The older version is kept if the configuration and
		/// <paramref name="versioningEnabled"/> say so. A changed path moves the entity with everything below it.
		/// </summary>
		public void Update(InspectionPlanBase[] entities, bool versioningEnabled)
		{
			if (entities == null)
				throw new ArgumentNullException(nameof(entities));
			lock (_Server.Lock)
			{
				foreach (var entity in entities.Where(e => e != null))
				{
					if (!_ByUuid.TryGetValue(entity.Uuid, out var stored) || (stored.Current is InspectionPlanPart) != (entity is InspectionPlanPart))
						throw new InvalidOperationException($"There is no {(entity is InspectionPlanPart ? "part" : "characteristic")} with the uuid {entity.Uuid}.");

					var old = stored.Current;
					var newPath = entity.Path ?? old.Path;
					if (newPath != old.Path)
					{
						CheckPath(entity, newPath);
						if (old.Path.IsRoot)
							throw new InvalidOperationException("The root part cannot be moved.");
						if (newPath.IsBelow(old.Path))
							throw new InvalidOperationException($"'{old.Path}' cannot be moved below itself.");
						if (_ByPath.ContainsKey(newPath))
							throw new InvalidOperationException($"An entity with the path '{newPath}' exists already.");
					}

					var now = _Server.Now();
					var updated = DtoCopy.Copy(entity);
					updated.Uuid = old.Uuid;
					updated.Path = old.Path;
					updated.Version = old.Version + 1;
					updated.Timestamp = now;
					if (updated is InspectionPlanPart part)
						part.CharChangeDate = ((InspectionPlanPart)old).CharChangeDate;

					if (_Server.KeepsVersions(versioningEnabled))
						stored.History.Add(old);
					stored.Current = updated;
					TouchOwner(updated, now);
					if (newPath != old.Path)
					{
						Move(old.Path, newPath);
						TouchOwner(updated, now);
					}
				}
			}
		}

		/// <summary>Deletes the entities of kind <typeparamref name="T"/> with these uuids and everything below them (the root part keeps itself).</summary>
		public void Delete<T>(Guid[] uuids) where T : InspectionPlanBase
		{
			if (uuids == null)
				throw new ArgumentNullException(nameof(uuids));
			lock (_Server.Lock)
			{
				foreach (var uuid in uuids)
				{
					if (_ByUuid.TryGetValue(uuid, out var stored) && stored.Current is T)
						RemoveBelow(stored.Current.Path, !stored.Current.Path.IsRoot, e => true);
				}
			}
		}

		/// <summary>
		/// Empties a part: removes what is below it except the kinds of entity <paramref name="keep"/> names, and the
		/// raw data of the part and of what it keeps unless raw data is kept too.
		/// </summary>
		public void ClearPart(Guid partUuid, ICollection<ClearPartKeepEntities> keep)
		{
			lock (_Server.Lock)
			{
				if (!_ByUuid.TryGetValue(partUuid, out var stored) || !(stored.Current is InspectionPlanPart))
					throw new InvalidOperationException($"There is no part with the uuid {partUuid}.");

				var keepParts = keep.Contains(ClearPartKeepEntities.Parts);
				var keepCharacteristics = keep.Contains(ClearPartKeepEntities.Characteristics);
				RemoveBelow(stored.Current.Path, false, e => e is InspectionPlanPart ? !keepParts : !keepCharacteristics);
				if (!keep.Contains(ClearPartKeepEntities.RawData))
				{
					foreach (var entity in _ByPath.Values.Select(e => e.Current).Where(e => e.Path.IsBelow(stored.Current.Path)))
						_Server.RawData.RemoveAllOf(entity);
				}
			}
		}

		/// <summary>Whether a part or characteristic with this uuid exists (call it under the server's lock).</summary>
		public bool Exists(Guid uuid, bool isPart)
		{
			return _ByUuid.TryGetValue(uuid, out var stored) && (stored.Current is InspectionPlanPart) == isPart;
		}

		private T[] Find<T>(PathInformation[] starts, int depth, bool includeStart, AttributeSelector selector, bool withHistory) where T : InspectionPlanBase
		{
			return _ByPath.Values
				.Where(e => e.Current is T && starts.Any(s => e.Current.Path.IsBelow(s)
					&& (includeStart || e.Current.Path.Count > s.Count)
					&& e.Current.Path.Count - s.Count <= depth))
				.OrderBy(e => e.Current.Path.Count)
				.ThenBy(e => e.Current.Path.ToString(), StringComparer.Ordinal)
				.Select(e => (T)e.ToResult(selector, withHistory))
				.ToArray();
		}

		/// <summary>Checks that <paramref name="path"/> fits the kind of <paramref name="entity"/> and that its parent exists and may hold it.</summary>
		private void CheckPath(InspectionPlanBase entity, PathInformation path)
		{
			if (path == null || path.IsRoot)
				throw new InvalidOperationException($"'{entity}' needs a path below the root.");

			var isPart = entity is InspectionPlanPart;
			if (path.Type != (isPart ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic))
				throw new InvalidOperationException($"The path '{path}' does not name a {(isPart ? "part" : "characteristic")}.");
			if (!_ByPath.TryGetValue(path.ParentPath, out var parent))
				throw new InvalidOperationException($"The parent '{path.ParentPath}' of '{path}' does not exist.");
			if (isPart && !(parent.Current is InspectionPlanPart))
				throw new InvalidOperationException($"The part '{path}' cannot be below a characteristic.");
		}

		/// <summary>Gives everything at or below <paramref name="from"/> the path it has below <paramref name="to"/>.</summary>
		private void Move(PathInformation from, PathInformation to)
		{
			foreach (var stored in _ByPath.Values.Where(e => e.Current.Path.IsBelow(from)).ToArray())
			{
				_ByPath.Remove(stored.Current.Path);
				stored.Current.Path = to + stored.Current.Path.RelativeTo(from);
			}
			foreach (var stored in _ByUuid.Values.Where(e => e.Current.Path.IsBelow(to)))
				_ByPath[stored.Current.Path] = stored;
		}

		/// <summary>Removes the entities below <paramref name="path"/> (and the one at it if <paramref name="includeSelf"/>) that <paramref name="remove"/> picks, with everything below them and their raw data.</summary>
		private void RemoveBelow(PathInformation path, bool includeSelf, Func<InspectionPlanBase, bool> remove)
		{
			var now = _Server.Now();
			var removed = _ByPath.Values
				.Where(e => e.Current.Path.IsBelow(path) && (includeSelf || e.Current.Path != path) && remove(e.Current))
				.Select(e => e.Current.Path)
				.ToArray();
			foreach (var stored in _ByPath.Values.Where(e => removed.Any(r => e.Current.Path.IsBelow(r))).ToArray())
			{
				_ByPath.Remove(stored.Current.Path);
				_ByUuid.Remove(stored.Current.Uuid);
				_Server.RawData.RemoveAllOf(stored.Current);
				TouchOwner(stored.Current, now);
			}
		}

		/// <summary>Marks the part that owns a characteristic as having changed characteristics.</summary>
		private void TouchOwner(InspectionPlanBase entity, DateTime now)
		{
			if (entity is InspectionPlanCharacteristic && _ByPath.TryGetValue(entity.Path.ParentPartPath, out var owner))
				((InspectionPlanPart)owner.Current).CharChangeDate = now;
		}

		private void Add(StoredEntity stored)
		{
			_ByUuid[stored.Current.Uuid] = stored;
			_ByPath[stored.Current.Path] = stored;
		}

		/// <summary>An entity's current version and its older versions (oldest first).</summary>
		private sealed class StoredEntity
		{
			public StoredEntity(InspectionPlanBase current)
			{
				Current = current;
			}

			public InspectionPlanBase Current { get; set; }

			public List<InspectionPlanBase> History { get; } = new List<InspectionPlanBase>();

			/// <summary>A copy to hand out, with its attributes unless the selector asks for none, and, if asked for, the older versions.</summary>
			public InspectionPlanBase ToResult(AttributeSelector selector, bool withHistory)
			{
				var result = Select(DtoCopy.Copy(Current), selector);
				if (!withHistory)
					return result;

				if (result is InspectionPlanPart part)
					part.History = History.Select(h => (InspectionPlanPart)Select(DtoCopy.Copy(h), selector)).ToArray();
				else
					((InspectionPlanCharacteristic)result).History = History.Select(h => (InspectionPlanCharacteristic)Select(DtoCopy.Copy(h), selector)).ToArray();
				return result;
			}

			private static InspectionPlanBase Select(InspectionPlanBase entity, AttributeSelector selector)
			{
				if (selector?.AllAttributes == AllAttributeSelection.False)
					entity.Attributes = new Api.DataService.Rest.Attribute[0];
				return entity;
			}
		}
	}
}
