/*
 * Sits in front of the raw data service client and keeps two caches: RawDataInfoCache for the
 * information lists of target entities and RawDataCache for file contents. Reads try the caches
 * first, fetch only what is missing and feed the results back into the caches. Write, delete and
 * rename call the service first. They then update the data cache, drop the target's information
 * entry so the next read refetches it, and raise Changed. Before upload, files are matched by name
 * against the current server information to choose between create and update and to skip unchanged
 * content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
    using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions;
    using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;
    using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;
    using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
    using RawDataService.Rest;

    public sealed class RawDataModel
    {
        public RawDataModel(IInternalRawDataServiceRestClient client)
        {
            _Client = client ?? throw new ArgumentNullException(nameof(client));
        }

        private readonly IInternalRawDataServiceRestClient _Client;

        private readonly RawDataCache _Cache = new RawDataCache();

        private readonly RawDataInfoCache _InfoCache = new RawDataInfoCache();

        /// <summary>
        /// Raised synchronously, once per affected target, after each write, delete, rename and
        /// invalidation.
        /// </summary>
        public event EventHandler<RawDataChangedEventArgs> Changed;



        /// <summary>
        /// Fetching with useCache false still stores the result, so this replaces the entities'
        /// info cache entries before raising Changed with RawDataChangeType.None for each entity.
        /// </summary>
        public async Task InvalidateCacheAsync(params RawDataTargetEntity[] entities)
        {
            await GetRawDataInfoAsync(entities, false);
            foreach (var entity in entities)
            {
                OnChanged(entity, RawDataChangeType.None);
            }
        }



        /// <summary>
        /// The array overload keeps at most one information per target Uuid, so one entity yields
        /// at most one match, and SingleOrDefault gives null when no file has this name.
        /// </summary>
        public async Task<RawDataInformation> GetRawDataInfoAsync(RawDataTargetEntity entity, string filename, bool useCache)
        {
            return (await GetRawDataInfoAsync(new[] { entity }, filename, useCache).ConfigureAwait(false)).SingleOrDefault();
        }

        /// <summary>
        /// Gets all available <see cref="RawDataInformation" /> with the given file name.
        /// </summary>
        public async Task<RawDataInformation[]> GetRawDataInfoAsync(RawDataTargetEntity[] entities, string filename, bool useCache)
        {
            // Keyed by target Uuid, so the first matching information per target wins and later
            // ones with the same case-insensitive file name are dropped.
            var dict = new Dictionary<string, RawDataInformation>();

            foreach (var info in (await GetRawDataInfoAsync(entities, useCache).ConfigureAwait(false)).Where(i => string.Equals(i.FileName, filename, StringComparison.OrdinalIgnoreCase)))
            {
                if (!dict.ContainsKey(info.Target.Uuid))
                {
                    dict.Add(info.Target.Uuid, info);
                }
            }

            return dict.Values.ToArray();
        }

        /// <summary>
        /// Gets all available <see cref="RawDataInformation" />.
        /// </summary>
        public Task<RawDataInformation[]> GetRawDataInfoAsync(RawDataTargetEntity entity, bool useCache, CancellationToken cancellationToken = default)
        {
            return GetRawDataInfoAsync(new[] { entity }, useCache, cancellationToken);
        }

        /// <summary>
        /// With useCache, fresh cached entries are used and only the missing targets are requested;
        /// without it, every entity is requested. Either way the fetch result goes through
        /// _InfoCache.Add, so targets that returned nothing are remembered as empty and cached
        /// reads skip them until their entry expires.
        /// </summary>
        public async Task<RawDataInformation[]> GetRawDataInfoAsync(RawDataTargetEntity[] entities, bool useCache, CancellationToken cancellationToken = default)
        {
            if (entities == null)
            {
                return new RawDataInformation[0];
            }

            var items = new List<RawDataInformation>();
            IReadOnlyList<RawDataTargetEntity> missing;
            if (useCache)
            {
                items.AddRange(_InfoCache.GetRawDataInformation(entities, out missing));
            }
            else
            {
                missing = ReadOnlyList<RawDataTargetEntity>.Adapter(entities);
            }

            // Every target was served from the cache, so no request is made.
            if (missing.Count == 0)
            {
                return items.ToArray();
            }

            var query = new RawDataQuery(missing.ToArray());

            var remoteInfos = await _Client.Fetch(query, null, cancellationToken).ConfigureAwait(false);
            if (remoteInfos != null)
            {
                items.AddRange(remoteInfos);
            }

            // Passing missing, not only the targets that came back, lets the cache store empty
            // entries for targets with no information.
            _InfoCache.Add(missing, remoteInfos);

            return items.ToArray();
        }

        /// <summary>
        /// Gets all available <see cref="RawDataInformation" /> matching the filter.
        /// </summary>
        public async Task<RawDataInformation[]> GetRawDataInfoAsync(RawDataTargetEntity[] entities, FilterCondition filter, CancellationToken cancellationToken = default)
        {
            if (entities == null)
            {
                return new RawDataInformation[0];
            }

            // Filtered queries are neither read from nor stored in the info cache.
            var q = new RawDataQuery(entities.ToArray());
            return await _Client.Fetch(q, filter, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the data of a <see cref="RawDataInformation" />.
        /// </summary>
        public async Task<RawData> GetRawDataAsync(RawDataInformation info, CancellationToken cancellationToken = default)
        {
            // A cache hit makes no request; a null download is returned as null and is not cached.
            if (_Cache.TryGetRawData(info, out var rawData))
            {
                return rawData;
            }

            var data = await _Client.GetRawData(info, cancellationToken).ConfigureAwait(false);
            if (data == null)
            {
                return null;
            }

            return _Cache.Add(new RawData(info, data));
        }

        /// <summary>
        /// Gets the data of <see cref="RawDataInformation" />.
        /// </summary>
        public async Task<RawData[]> GetRawDataAsync(RawDataInformation[] infos, CancellationToken cancellationToken = default)
        {
            if (infos == null || infos.Length == 0)
            {
                return new RawData[0];
            }

            // The result holds cached items first and downloaded ones after, so its order can
            // differ from the order of infos.
            var infos2Fetch = GetRawDataInformation2Fetch(infos, out var alreadyFetched);
            if (infos2Fetch.Length == 0)
            {
                return alreadyFetched.ToArray();
            }

            List<RawData> result = new List<RawData>();
            result.AddRange(alreadyFetched);

            // One bulk request covers every uncached item, and the caller gets what
            // _Cache.AddRange returns for them.
            var data = await _Client.GetRawDataBulk(infos2Fetch, cancellationToken).ConfigureAwait(false);
            result.AddRange(_Cache.AddRange(data));

            return result.ToArray();
        }

        /// <summary>
        /// Splits infos into raw data already cached and infos still to download; each part keeps
        /// the input order.
        /// </summary>
        private RawDataInformation[] GetRawDataInformation2Fetch(RawDataInformation[] infos, out IEnumerable<RawData> alreadyFetched)
        {
            var rawFetched = new List<RawData>();
            var rawDataInfo2Fetch = new List<RawDataInformation>(infos.Length);

            // get all already fetched raw data
            foreach (var info in infos)
            {
                if (_Cache.TryGetRawData(info, out var rawData))
                {
                    rawFetched.Add(rawData);
                }
                else
                {
                    rawDataInfo2Fetch.Add(info);
                }
            }

            alreadyFetched = rawFetched;
            return rawDataInfo2Fetch.ToArray();
        }


        /// <summary>
        /// Thumbnails go straight to the client by target and key, with no caching.
        /// </summary>
        public Task<byte[]> GetRawDataThumbnailAsync(RawDataInformation info, CancellationToken token)
        {
            return _Client.GetRawDataThumbnail(info.Target, info.Key, token);
        }

        /// <summary>
        /// Uploads one item at a time after CheckRawDataKeyAndMd5Async has dropped unchanged files
        /// and set each Key. A negative key means no file of that name exists, so the file is
        /// created; otherwise it is updated. If one upload throws, the earlier ones are already
        /// stored, cached and announced.
        /// </summary>
        public async Task WriteRawDataAsync(params RawData[] rawDatas)
        {
            var uploadableRawData = await CheckRawDataKeyAndMd5Async(rawDatas).ConfigureAwait(false);
            foreach (RawData rawData in uploadableRawData)
            {
                if (rawData.Key < 0)
                {
                    await _Client.CreateRawData(rawData, rawData.Data).ConfigureAwait(false);
                }
                else
                {
                    await _Client.UpdateRawData(rawData, rawData.Data).ConfigureAwait(false);
                }
                _Cache.Add(rawData);
                // The target's information list is now stale, so its entry is dropped and the next
                // read fetches it again.
                _InfoCache.Remove(rawData.Target);
                OnChanged(rawData.Target, RawDataChangeType.Write);
            }
        }

        /// <summary>
        /// The service call comes first, so a failed delete leaves both caches and the listeners
        /// untouched.
        /// </summary>
        public async Task DeleteRawDataAsync(RawDataInformation info)
        {
            await _Client.DeleteRawData(info).ConfigureAwait(false);
            _Cache.Remove(info);
            _InfoCache.Remove(info.Target);
            OnChanged(info.Target, RawDataChangeType.Delete);
        }

        /// <summary>
        /// Changes the caller's info in place and returns that same instance. oldInfo is a snapshot
        /// with the previous file name and lets the cached data move to the new info. The content
        /// is downloaded and uploaded again under the changed info.
        /// </summary>
        public async Task<RawDataInformation> RenameRawDataAsync(RawDataInformation info, string newName)
        {
            var oldInfo = info.XmlClone();
            info.FileName = newName;

            var data = await _Client.GetRawData(info).ConfigureAwait(false);
            await _Client.UpdateRawData(info, data).ConfigureAwait(false);
            _Cache.Update(oldInfo, info);
            _InfoCache.Remove(info.Target);
            OnChanged(info.Target, RawDataChangeType.Write);

            return info;
        }

        private async Task<RawData[]> CheckRawDataKeyAndMd5Async(RawData[] rawDatas)
        {
            // Reads current server information with useCache false, which also refreshes the info
            // cache.
            var dict = (await GetRawDataInfoAsync(rawDatas.Select(r => r.Target).ToArray(), false).ConfigureAwait(false)).GroupBy(i => i.Target.Uuid).ToDictionary(k => k.Key, v => v.ToArray());

            var uploadableRawData = new List<RawData>(rawDatas.Length);
            foreach (var rawData in rawDatas)
            {
                var rawDataExists = false;
                var doUpload = true;
                if (rawData.MD5 == Guid.Empty)
                {
                    // A missing MD5 is computed from Data before the comparison.
                    rawData.MD5 = HashBuilder.ComputeHash(rawData.Data);
                }
                if (dict.ContainsKey(rawData.Target.Uuid))
                {
                    foreach (var info in dict[rawData.Target.Uuid])
                    {
                        if (string.Equals(info.FileName, rawData.FileName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Example: the server has a.txt with key 3 and MD5 X. A RawData named
                            // A.TXT with MD5 X gets Key 3 and is skipped, and one with MD5 Y gets
                            // Key 3 and is uploaded. An empty server MD5 forces the upload.
                            doUpload = info.MD5 != rawData.MD5 || info.MD5 == Guid.Empty;
                            rawData.Key = info.Key;
                            rawDataExists = true;
                            break;
                        }
                    }
                }
                if (!rawDataExists)
                {
                    // No file of that name exists on the target, so -1 sends the item to
                    // CreateRawData.
                    rawData.Key = -1;
                }
                // Items are changed even when they are skipped; each gets KeySpecified and its
                // Key.
                rawData.KeySpecified = true;
                if (doUpload)
                {
                    uploadableRawData.Add(rawData);
                }
            }
            return uploadableRawData.ToArray();
        }

        /// <summary>
        /// Handlers run on the calling thread, so an exception from a handler reaches the calling
        /// operation after its service call has completed.
        /// </summary>
        private void OnChanged(RawDataTargetEntity entity, RawDataChangeType change)
        {
            Changed?.Invoke(this, new RawDataChangedEventArgs(entity, change));
        }
    }
}
