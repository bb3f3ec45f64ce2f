/*
 * Caches raw data bytes in a MemoryCache keyed by the MD5 Guid string, with each entry expiring
 * ten minutes after it is set. Each cache entry pairs a fresh RawDataInformation with a DataEntry
 * that has passed through an intern list keyed by MD5, and the entry stores whichever DataEntry
 * that list returns. Lookups rebuild a RawData from the caller's information plus the cached
 * bytes. Update moves the bytes to a new key, and Remove drops a key.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Caching;

	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;

	internal class RawDataCache
	{
		#region Fields

		/// <summary>
		/// This is an absolute lifetime: each Set adds it to the current UTC time, so an entry
		/// expires ten minutes after its last Set whether or not it is read.
		/// </summary>
		private static readonly TimeSpan MaxCacheAge = TimeSpan.FromMinutes(10);

		/// <summary>
		/// Keys DataEntry objects by their MD5; both entry builders keep the instance Intern hands
		/// back, not the one passed in.
		/// </summary>
		private readonly InternList<Guid, DataEntry> _InternedDataEntries = new InternList<Guid, DataEntry>(d => d.MD5);
		private readonly MemoryCache _MemoryCache = new MemoryCache("RawDataCache");

		#endregion

		#region Methods

		public bool Contains(RawDataInformation info)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));

			return this._MemoryCache.Contains(info.MD5.ToString());
		}

		public bool TryGetRawData(RawDataInformation info, out RawData data)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));

			// Get returns null for a missing or expired key; the cast holds because every Set in
			// this class stores a CacheEntry.
			var entry = (CacheEntry)this._MemoryCache.Get(info.MD5.ToString());
			if (entry != null)
			{
				// Only the bytes come from the cache; the metadata comes from the caller's info,
				// not from the cached RawDataInformation.
				data = new RawData(info, entry.DataEntry.Data);
				return true;
			}

			data = null;
			return false;
		}

		public RawData GetRawData(RawDataInformation info)
		{
			if (this.TryGetRawData(info, out RawData data))
				return data;
			throw new KeyNotFoundException($"Unable to find raw data entry for '{info.FileName}' [Md5: {info.MD5}]");
		}

		public RawData Add(RawData item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// With no bytes nothing is cached and the caller gets null rather than an exception.
			if (item.Data == null)
				return null;

			// RawData is passed where RawDataInformation is expected; on a hit the existing bytes
			// are returned and the expiry is not refreshed.
			if (this.TryGetRawData(item, out RawData cached))
				return cached;

			var info = new RawDataInformation(item);
			var entry = this.CreateCacheEntry(item);
			this._MemoryCache.Set(info.MD5.ToString(), entry, DateTime.UtcNow + MaxCacheAge);

			return new RawData(info, entry.DataEntry.Data);
		}

		public IEnumerable<RawData> AddRange(IEnumerable<RawData> items)
		{
			// Unlike Add, items without a Target are dropped too, and existing keys are set again
			// rather than reused. ToArray runs the lazy builder once, so the same entries are both
			// stored and returned.
			var entries = this.CreateCacheEntries(items.Where(IsValidRawData)).ToArray();
			foreach (var entry in entries)
				this._MemoryCache.Set(entry.RawDataInformation.MD5.ToString(), entry, DateTime.UtcNow + MaxCacheAge);

			return entries.Select(e => new RawData(e.RawDataInformation, e.DataEntry.Data));
		}

		private static bool IsValidRawData(RawData data) => data.Target != null &&
			data.Data != null;

		private CacheEntry CreateCacheEntry(RawData item) => new CacheEntry
		{
			RawDataInformation = new RawDataInformation(item),
			DataEntry = this._InternedDataEntries.Intern(new DataEntry(item))
		};

		private IEnumerable<CacheEntry> CreateCacheEntries(IEnumerable<RawData> items)
		{
			// Groups items by DataEntry equality, that is by MD5, so each hash is interned once;
			// for example, hashes A, A, B give two keys, with A mapping to two infos.
			var groups = items.Select(i => new { Info = i, Data = new DataEntry(i) }).GroupBy(k => k.Data, v => v.Info).ToDictionary(g => g.Key, v => v.ToArray());
			foreach (var dataEntry in this._InternedDataEntries.Intern(groups.Keys))
			{
				// The interned instance still finds its group because DataEntry equality and hash
				// code depend only on MD5.
				foreach (var info in groups[dataEntry])
				{
					yield return new CacheEntry
					{
						RawDataInformation = new RawDataInformation(info),
						DataEntry = dataEntry
					};
				}
			}
		}

		public void Update(RawDataInformation oldInfo, RawDataInformation newInfo)
		{
			// Remove returns the removed object, or null when oldInfo's key is absent, in which
			// case nothing is added back. Otherwise the bytes are stored under the new key with a
			// fresh ten-minute expiry.
			var entry = (CacheEntry)this._MemoryCache.Remove(oldInfo.MD5.ToString());
			if (entry == null)
				return;

			var newEntry = this.CreateCacheEntry(new RawData(newInfo, entry.DataEntry.Data));
			this._MemoryCache.Set(newInfo.MD5.ToString(), newEntry, DateTime.UtcNow + MaxCacheAge);
		}

		public void Remove(RawDataInformation info)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));

			this._MemoryCache.Remove(info.MD5.ToString());
		}

		#endregion

		#region Nested types

		private class CacheEntry
		{
			#region Fields

			public RawDataInformation RawDataInformation;
			public DataEntry DataEntry;

			#endregion
		}

		private class DataEntry
		{
			#region Fields

			public readonly byte[] Data;
			public readonly Guid MD5;

			#endregion

			#region Constructors

			public DataEntry(RawData data)
			{
				this.Data = data.Data;
				// An empty MD5 means unknown, so the hash is computed from the bytes; a non-empty
				// MD5 is used as given without checking the bytes.
				this.MD5 = data.MD5 != Guid.Empty ? data.MD5 : this.Data.ComputeHash();
			}

			#endregion

			#region Methods

			/// <summary>
			/// Equality and hash code rest only on MD5, so GroupBy and the intern list treat
			/// entries with the same hash as one, whatever their byte arrays.
			/// </summary>
			public override bool Equals(object obj) => obj is DataEntry item &&
				item.MD5 == this.MD5;

			public override int GetHashCode() => this.MD5.GetHashCode();

			#endregion
		}

		#endregion
	}
}
