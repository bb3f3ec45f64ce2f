// Part of the stand-in for the PiWeb server (outside code): its raw data, written from the callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Server
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;

	/// <summary>
	/// The raw data files of a server per target entity, each with its key, file name, MIME type, MD5, size and dates.
	/// Files of parts and characteristics need an existing target. Every member takes the server's lock.
	/// </summary>
	internal sealed class RawDataStore
	{
		private readonly InMemoryServer _Server;
		private readonly Dictionary<RawDataTargetEntity, List<StoredFile>> _Files = new Dictionary<RawDataTargetEntity, List<StoredFile>>(new RawDataTargetEntityComparer());

		public RawDataStore(InMemoryServer server)
		{
			_Server = server;
		}

		/// <summary>The descriptions of the files of the targets (in key order) that match <paramref name="filter"/>.</summary>
		public RawDataInformation[] List(IEnumerable<RawDataTargetEntity> targets, FilterCondition filter)
		{
			if (targets == null)
				throw new ArgumentNullException(nameof(targets));
			lock (_Server.Lock)
			{
				return targets.Where(t => t != null)
					.Distinct(new RawDataTargetEntityComparer())
					.SelectMany(t => _Files.TryGetValue(t, out var files) ? files : Enumerable.Empty<StoredFile>())
					.Select(f => new RawDataInformation(f.Info))
					.Where(i => filter == null || filter.IsMatch(i))
					.ToArray();
			}
		}

		/// <summary>A copy of the file's bytes, or null if there is no such file.</summary>
		public byte[] GetData(RawDataTargetEntity target, int key)
		{
			lock (_Server.Lock)
				return (byte[])Find(target, key)?.Data.Clone();
		}

		/// <summary>The preview of an image file (the image itself); null for other files, which have none.</summary>
		public byte[] GetThumbnail(RawDataTargetEntity target, int key)
		{
			lock (_Server.Lock)
			{
				var file = Find(target, key);
				return file != null && file.Info.MimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase)
					? (byte[])file.Data.Clone()
					: null;
			}
		}

		/// <summary>Adds a file; it gets the caller's key if one is given and free, else the next free key.</summary>
		public void Create(RawDataInformation info, byte[] data)
		{
			Check(info, data);
			lock (_Server.Lock)
			{
				CheckTarget(info.Target);
				if (!_Files.TryGetValue(info.Target, out var files))
					_Files[info.Target] = files = new List<StoredFile>();

				var key = info.KeySpecified && info.Key >= 0 ? info.Key : files.Select(f => f.Info.Key + 1).DefaultIfEmpty(0).Max();
				if (files.Any(f => f.Info.Key == key))
					throw new InvalidOperationException($"The raw data key {key} of {info.Target} is taken.");

				var now = _Server.Now();
				var file = new StoredFile(new RawDataInformation(info) { Key = key, KeySpecified = true, Created = now });
				file.Write(info, data, now);
				files.Add(file);
				files.Sort((a, b) => a.Info.Key.CompareTo(b.Info.Key));
			}
		}

		/// <summary>Writes the name, MIME type and bytes of an existing file; it keeps its key and creation date.</summary>
		public void Update(RawDataInformation info, byte[] data)
		{
			Check(info, data);
			lock (_Server.Lock)
			{
				var file = Find(info.Target, info.Key)
					?? throw new InvalidOperationException($"There is no raw data with the key {info.Key} on {info.Target}.");
				file.Write(info, data, _Server.Now());
			}
		}

		/// <summary>Deletes the target's file with the key, if there is one.</summary>
		public void Delete(RawDataTargetEntity target, int key)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			lock (_Server.Lock)
			{
				if (!_Files.TryGetValue(target, out var files))
					return;
				files.RemoveAll(f => f.Info.Key == key);
				if (files.Count == 0)
					_Files.Remove(target);
			}
		}

		/// <summary>Deletes the files of a part or characteristic (call it under the server's lock).</summary>
		public void RemoveAllOf(InspectionPlanBase entity)
		{
			var kind = entity is InspectionPlanPart ? RawDataEntity.Part : RawDataEntity.Characteristic;
			_Files.Remove(new RawDataTargetEntity(kind, entity.Uuid.ToString()));
		}

		private StoredFile Find(RawDataTargetEntity target, int key)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return _Files.TryGetValue(target, out var files) ? files.FirstOrDefault(f => f.Info.Key == key) : null;
		}

		private static void Check(RawDataInformation info, byte[] data)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));
			if (data == null)
				throw new ArgumentNullException(nameof(data));
			if (info.Target == null)
				throw new ArgumentException("The raw data has no target.", nameof(info));
			if (string.IsNullOrEmpty(info.FileName))
				throw new ArgumentException("The raw data has no file name.", nameof(info));
		}

		/// <summary>A part or characteristic target must exist; the part with the empty uuid is the root part.</summary>
		private void CheckTarget(RawDataTargetEntity target)
		{
			if (target.Entity != RawDataEntity.Part && target.Entity != RawDataEntity.Characteristic)
				return;
			if (!Guid.TryParse(target.Uuid, out var uuid) || !_Server.InspectionPlan.Exists(uuid, target.Entity == RawDataEntity.Part))
				throw new InvalidOperationException($"The target {target} of the raw data does not exist.");
		}

		/// <summary>A stored file: its description and bytes.</summary>
		private sealed class StoredFile
		{
			public StoredFile(RawDataInformation info)
			{
				Info = info;
			}

			public RawDataInformation Info { get; }

			public byte[] Data { get; private set; }

			public void Write(RawDataInformation info, byte[] data, DateTime now)
			{
				Data = (byte[])data.Clone();
				Info.FileName = info.FileName;
				Info.MimeType = string.IsNullOrEmpty(info.MimeType) ? "application/octet-stream" : info.MimeType;
				Info.Size = Data.Length;
				Info.MD5 = HashBuilder.ComputeHash(Data);
				Info.LastModified = now;
			}
		}
	}
}
