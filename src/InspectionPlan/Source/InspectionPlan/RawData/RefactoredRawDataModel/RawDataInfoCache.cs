/*
 * Caches lists of raw data information per target entity, keyed by the entity's Uuid, for fifteen
 * minutes after they were stored. Add records a fetch result. It turns each requested target that
 * came back with nothing into an empty entry, so that target counts as known, and it evicts
 * expired entries it passes over. Both GetRawDataInformation overloads return only fresh entries.
 * The list overload also evicts expired entries and reports them, together with never-cached
 * targets, as missing. One ReaderWriterLockSlim guards the dictionary: Add and the list lookup
 * hold its upgradeable read lock and take the write lock only to change the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
    internal class RawDataInfoCache
    {
        /// <summary>
        /// Keys compare through RawDataTargetEntityComparer, so distinct entity objects with the
        /// same Uuid share one entry.
        /// </summary>
        private readonly Dictionary<RawDataTargetEntity, CacheEntry> _Entries =
            new Dictionary<RawDataTargetEntity, CacheEntry>(new RawDataTargetEntityComparer());

        /// <summary>
        /// Upgradeable read mode admits only one holder at a time, so Add and the list lookup run
        /// one after the other while plain readers go on until a write lock is taken.
        /// </summary>
        private readonly ReaderWriterLockSlim _EntriesLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Infos for targets not listed in targets are cached as well. Example: targets are A, B
        /// and C, infos are a1 and a2 for A, and the cache holds B and a D stored 20 minutes ago.
        /// Requested becomes {B, C}. B's entry is reset to empty in place and D is evicted. A then
        /// gets [a1, a2] and C gets an empty entry, all stamped with the same now.
        /// </summary>
        public void Add(IEnumerable<RawDataTargetEntity> targets, IEnumerable<RawDataInformation> infos)
        {
            IList<RawDataInformation> fetchedInfo;

            _EntriesLock.EnterUpgradeableReadLock();
            try
            {
                var now = DateTime.UtcNow;

                // Starts as every requested target; each target that got information is removed,
                // leaving the targets that had no result.
                var requested = new HashSet<RawDataTargetEntity>(targets, new RawDataTargetEntityComparer());
                var returned = new MultiDictionary<RawDataTargetEntity, RawDataInformation>(new RawDataTargetEntityComparer(), null);
                foreach (var info in infos)
                {
                    returned.Add(info.Target, info);
                    requested.Remove(info.Target);
                }

                var removeEntry = new List<RawDataTargetEntity>();

                foreach (var entityEntryPair in _Entries)
                {
                    var entity = entityEntryPair.Key;
                    var entry = entityEntryPair.Value;
                    // Existing entries are changed in place, and RemoveAll and requested.Remove
                    // take handled targets out so the later passes only add new entries.
                    if (returned.TryGetValue(entity, out fetchedInfo))
                    {
                        entry.Information = fetchedInfo.ToArray();
                        entry.Timestamp = now;
                        returned.RemoveAll(entity);
                    }
                    else if (requested.Contains(entity))
                    {
                        entry.Information = new RawDataInformation[0];
                        entry.Timestamp = now;
                        requested.Remove(entity);
                    }
                    else if (now - entry.Timestamp > FetchTimeout)
                    {
                        // Removal waits until the loop ends because the dictionary is being
                        // enumerated here.
                        removeEntry.Add(entity);
                    }
                }

                if (removeEntry.Count > 0)
                {
                    _EntriesLock.EnterWriteLock();
                    try
                    {
                        foreach (var entity in removeEntry)
                        {
                            _Entries.Remove(entity);
                        }
                    }
                    finally
                    {
                        _EntriesLock.ExitWriteLock();
                    }
                }

                if (returned.Count > 0)
                {
                    _EntriesLock.EnterWriteLock();
                    try
                    {
                        foreach (var entity in returned.Keys)
                        {
                            _Entries[entity] = new CacheEntry { Timestamp = now, Information = returned[entity].ToArray() };
                        }
                    }
                    finally
                    {
                        _EntriesLock.ExitWriteLock();
                    }
                }

                if (requested.Count > 0)
                {
                    _EntriesLock.EnterWriteLock();
                    try
                    {
                        foreach (var entity in requested)
                        {
                            // An empty array marks the target as fetched with no information, so
                            // lookups return it instead of reporting the target as missing.
                            _Entries[entity] = new CacheEntry { Timestamp = now, Information = new RawDataInformation[0] };
                        }
                    }
                    finally
                    {
                        _EntriesLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                _EntriesLock.ExitUpgradeableReadLock();
            }
        }

        public void Remove(RawDataTargetEntity target)
        {
            _EntriesLock.EnterWriteLock();
            try
            {
                _Entries.Remove(target);
            }
            finally
            {
                _EntriesLock.ExitWriteLock();
            }
        }

        public void Clear()
        {
            _EntriesLock.EnterWriteLock();
            try
            {
                _Entries.Clear();
            }
            finally
            {
                _EntriesLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the stored array itself, or null when there is no entry or the entry is older
        /// than FetchTimeout; an expired entry is left in place here. A target stored as empty
        /// yields an empty array, not null.
        /// </summary>
        public RawDataInformation[] GetRawDataInformation(RawDataTargetEntity target)
        {
            RawDataInformation[] result = null;
            var now = DateTime.UtcNow;

            _EntriesLock.EnterReadLock();
            try
            {
                CacheEntry entry;
                if (_Entries.TryGetValue(target, out entry)
                    && now - entry.Timestamp <= FetchTimeout)
                {
                    result = entry.Information;
                }
            }
            finally
            {
                _EntriesLock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// Missing targets come back in input order, never-cached ones first and expired ones
        /// after. Evicting expired entries lets the next Add create them anew. A target listed
        /// twice is looked up twice and can appear twice in the result or in the missing list.
        /// </summary>
        public IEnumerable<RawDataInformation> GetRawDataInformation(IEnumerable<RawDataTargetEntity> targets, out IReadOnlyList<RawDataTargetEntity> missingTargets)
        {
            List<RawDataInformation> result = new List<RawDataInformation>();
            List<RawDataTargetEntity> missing = new List<RawDataTargetEntity>();
            List<RawDataTargetEntity> timeout = new List<RawDataTargetEntity>();

            _EntriesLock.EnterUpgradeableReadLock();
            try
            {
                var now = DateTime.UtcNow;

                foreach (var target in targets)
                {
                    CacheEntry entry;
                    if (_Entries.TryGetValue(target, out entry))
                    {
                        if (now - entry.Timestamp <= FetchTimeout)
                        {
                            result.AddRange(entry.Information);
                        }
                        else
                        {
                            timeout.Add(target);
                        }
                    }
                    else
                    {
                        missing.Add(target);
                    }
                }

                if (timeout.Count > 0)
                {
                    _EntriesLock.EnterWriteLock();
                    try
                    {
                        foreach (var target in timeout)
                        {
                            _Entries.Remove(target);
                        }
                    }
                    finally
                    {
                        _EntriesLock.ExitWriteLock();
                    }
                }

                missing.AddRange(timeout);
                missingTargets = ReadOnlyList<RawDataTargetEntity>.Adapter(missing);
            }
            finally
            {
                _EntriesLock.ExitUpgradeableReadLock();
            }

            return result;
        }

        private class CacheEntry
        {
            public DateTime Timestamp;
            public RawDataInformation[] Information;
        }

        /// <summary>
        /// Compares by Uuid only; two nulls compare unequal, and GetHashCode needs a non-null
        /// entity.
        /// </summary>
        private class RawDataTargetEntityComparer : IEqualityComparer<RawDataTargetEntity>
        {
            public bool Equals(RawDataTargetEntity x, RawDataTargetEntity y)
            {
                if (x == null || y == null)
                {
                    return false;
                }
                return x.Uuid == y.Uuid;
            }

            public int GetHashCode(RawDataTargetEntity obj)
            {
                return obj.Uuid.GetHashCode();
            }
        }

        /// <summary>
        /// An entry exactly this old still counts as fresh, because the checks use &lt;= and &gt;.
        /// </summary>
        private static readonly TimeSpan FetchTimeout = TimeSpan.FromMinutes(15);
    }
}
