/*
 * Keeps inspection plan entities in two dictionaries, one keyed by uuid and one by path, plus a
 * set of uuids marked as non-existing, all guarded by one shared Lock. Writers update both
 * dictionaries inside the lock, so each entity can be found by either key. Add and RefillWithRange
 * copy the dictionary counts while locked and compare them afterwards, logging an error when they
 * differ. Enumeration works on a copy of the uuid dictionary's values, taken the first time the
 * enumerator is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	/// <summary>
	///    Thread safe InspectionPlan cache.
	///    This class automatically synchronizes concurrent access.
	/// </summary>
	/// <typeparam name="T"> Must implement IInspectionPlanEntity </typeparam>
	public class InspectionPlanModelCache<T> : IEnumerable<T> where T : IInspectionPlanEntity
	{
		/// <summary>
		/// Logger name includes the type argument, so each closed generic cache logs under its own
		/// name.
		/// </summary>
		protected static readonly ILog Log = LogManager.GetLogger($"{nameof(InspectionPlanModelCache<T>)}<{typeof(T)}>");

		private readonly Dictionary<Guid, T> _ModelItemsByUuid = new Dictionary<Guid, T>();
		private readonly Dictionary<PathInformation, T> _ModelItemsByPath = new Dictionary<PathInformation, T>();

		/// <summary>
		/// Exposed so callers can hold the same lock across several calls; it is also taken by the
		/// enumerator when it makes its copy.
		/// </summary>
		public object Lock { get; } = new object();

		/// <summary>
		/// Returns default(T) when the uuid is absent instead of throwing; use TryGetValue to tell
		/// a missing entry from a stored default.
		/// </summary>
		public T this[Guid uuid]
		{
			get
			{
				lock ( Lock )
				{
					_ModelItemsByUuid.TryGetValue( uuid, out var result );
					return result;
				}
			}
		}

		public T this[PathInformation path]
		{
			get
			{
				lock ( Lock )
				{
					_ModelItemsByPath.TryGetValue( path, out var result );
					return result;
				}
			}
		}

		/// <summary>
		/// Uuids known to have no entity; adding an entity with such a uuid removes the mark.
		/// </summary>
		private readonly HashSet<Guid> _NonExistingUuids = new HashSet<Guid>();

		public int Count => _ModelItemsByUuid.Count;


		public void Clear()
		{
			lock ( Lock )
			{
				_ModelItemsByPath.Clear();
				_ModelItemsByUuid.Clear();
				_NonExistingUuids.Clear();
			}
		}

		public void Add( T item )
		{
			int pathCount;
			int uuidCount;
			lock ( Lock )
			{
				// Assigning by indexer replaces any entry with the same key, so re-adding an
				// entity overwrites it rather than throwing.
				_ModelItemsByPath[item.Path] = item;
				_ModelItemsByUuid[item.Uuid] = item;
				pathCount = _ModelItemsByPath.Count;
				uuidCount = _ModelItemsByUuid.Count;
				_NonExistingUuids.Remove( item.Uuid );
			}

			CheckCacheConsistency( nameof(Add), pathCount, uuidCount );
		}

		public void RefillWithRange( IEnumerable<T> items )
		{
			int pathCount;
			int uuidCount;
			lock ( Lock )
			{
				// Only the two dictionaries are emptied; non-existing marks survive, except for
				// uuids in the new items.
				_ModelItemsByPath.Clear();
				_ModelItemsByUuid.Clear();
				foreach ( var item in items )
				{
					_ModelItemsByPath[item.Path] = item;
					_ModelItemsByUuid[item.Uuid] = item;
					_NonExistingUuids.Remove( item.Uuid );
				}
				pathCount = _ModelItemsByPath.Count;
				uuidCount = _ModelItemsByUuid.Count;
			}

			// Logged under the name AddRange, not the method's own name.
			CheckCacheConsistency( "AddRange", pathCount, uuidCount );
		}

		/// <summary>
		/// Removes the entry at path plus every entry whose key IsBelow it, returning how many were
		/// removed: removing /a with /a/b and /a/b/c present returns 3. A null or unknown path
		/// returns 0.
		/// </summary>
		public int Remove( PathInformation path )
		{
			lock ( Lock )
			{
				if ( path == null || !_ModelItemsByPath.TryGetValue( path, out T removedItem ) )
				{
					return 0;
				}

				_ModelItemsByPath.Remove( path );
				_ModelItemsByUuid.Remove( removedItem.Uuid );

				int deleteCount = 1;
				// ToArray copies the matches first, because the dictionary cannot be changed while
				// it is being enumerated.
				foreach ( var entry in _ModelItemsByPath.Where( e => e.Key.IsBelow( path ) ).ToArray() )
				{
					// A stored key that differs from its entity's Path is logged, but the entry is
					// still removed.
					if ( entry.Key != entry.Value.Path )
					{
						Log.ErrorFormat( "Invalid internal cache state detected: {0} paths : {1} uuids; entry.Key = {2}, entry.Value.Path = {3}", _ModelItemsByPath.Count, _ModelItemsByUuid.Count, entry.Key, entry.Value.Path );
					}

					_ModelItemsByPath.Remove( entry.Key );
					_ModelItemsByUuid.Remove( entry.Value.Uuid );
					++deleteCount;
				}

				return deleteCount;
			}
		}

		/// <summary>
		///    Marks a uuid as a non existing object. Remember: we had some non existing uuids in process file, which cause the
		///    insp. plan cache to query again
		///    for these uuids on each execution cycle
		///    See WP 10589
		/// </summary>
		/// <param name="uuid"> non existing uuid </param>
		public void AddNonExistingUuid( Guid uuid )
		{
			lock ( Lock )
			{
				_NonExistingUuids.Add( uuid );
			}
		}

		/// <summary>
		///    Returns true, if the uuid is a marked non existing object
		///    See WP 10589
		/// </summary>
		/// <param name="uuid"> uuid to check </param>
		/// <returns> true, if the uuid is non existing object, false otherwise </returns>
		public bool IsNonExistingUuid( Guid uuid )
		{
			lock ( Lock )
			{
				return _NonExistingUuids.Contains( uuid );
			}
		}

		/// <summary>
		/// Counts are passed in because the check runs after the lock is released, so it reads the
		/// values taken under the lock.
		/// </summary>
		private static void CheckCacheConsistency( string methodName, int modelItemsByPathCount, int modelItemsByUuidCount )
		{
			if ( modelItemsByPathCount == modelItemsByUuidCount )
			{
				return;
			}

			var methodNameString = string.IsNullOrEmpty( methodName ) ? "" : methodName + ": ";
			Log.ErrorFormat( "{0}Invalid internal cache state detected: {1} paths : {2} uuids", methodNameString, modelItemsByPathCount, modelItemsByUuidCount );
		}

		public bool TryGetValue( Guid uuid, out T result )
		{
			lock ( Lock )
			{
				return _ModelItemsByUuid.TryGetValue( uuid, out result );
			}
		}

		public bool TryGetValue( PathInformation path, out T result )
		{
			lock ( Lock )
			{
				return _ModelItemsByPath.TryGetValue( path, out result );
			}
		}

		#region IEnumerable<T> Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new CacheEnumerator( this );
		}

		private class CacheEnumerator : IEnumerator<T>
		{
			private readonly Lazy<IEnumerator<T>> _LazyEnumerator;

			public CacheEnumerator( InspectionPlanModelCache<T> cache )
			{
				// PublicationOnly lets several threads race to build the copy on first use, but
				// only one result is kept.
				_LazyEnumerator = new Lazy<IEnumerator<T>>( () => CreateEnumerator( cache ), LazyThreadSafetyMode.PublicationOnly );
			}

			private static IEnumerator<T> CreateEnumerator( InspectionPlanModelCache<T> cache )
			{
				List<T> items;
				lock ( cache.Lock )
				{
					items = cache._ModelItemsByUuid.Values.ToList();
				}

				return items.GetEnumerator();
			}

			public void Dispose()
			{
				// Nothing to dispose if the copy was never created.
				if ( _LazyEnumerator.IsValueCreated )
				{
					_LazyEnumerator.Value.Dispose();
				}
			}

			public bool MoveNext()
			{
				return _LazyEnumerator.Value.MoveNext();
			}

			public void Reset()
			{
				_LazyEnumerator.Value.Reset();
			}

			public T Current => _LazyEnumerator.Value.Current;
			object IEnumerator.Current => Current;
		}

		#endregion
	}
}
