// Stand-in for the PiWeb server (outside code) that the REST clients talk to: an in-memory store, written from the callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Server
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>
	/// One in-memory quality database server, chosen by its url: one per url in the process, shared by every client of
	/// that url. It holds the configuration, the catalogues, the inspection plan and the raw data; all access goes
	/// through <see cref="Lock"/>. Everything handed out is a copy.
	/// </summary>
	internal sealed class InMemoryServer
	{
		private static readonly Dictionary<string, InMemoryServer> Servers = new Dictionary<string, InMemoryServer>(StringComparer.OrdinalIgnoreCase);

		private readonly List<Catalog> _Catalogs = new List<Catalog>();
		private Configuration _Configuration = new Configuration();
		private DateTime _LastTime;

		private InMemoryServer(string url)
		{
			Url = url;
			InspectionPlan = new InspectionPlanStore(this);
			RawData = new RawDataStore(this);
		}

		public string Url { get; }

		public object Lock { get; } = new object();

		public InspectionPlanStore InspectionPlan { get; }

		public RawDataStore RawData { get; }

		/// <summary>The server of <paramref name="databaseUrl"/> (letter case and a closing slash do not count).</summary>
		public static InMemoryServer Get(string databaseUrl)
		{
			if (string.IsNullOrWhiteSpace(databaseUrl))
				throw new ArgumentException("No database url given.", nameof(databaseUrl));

			var url = databaseUrl.Trim().TrimEnd('/');
			lock (Servers)
			{
				if (!Servers.TryGetValue(url, out var server))
					Servers[url] = server = new InMemoryServer(url);
				return server;
			}
		}

		/// <summary>The current UTC time, always later than the one before (call it under <see cref="Lock"/>).</summary>
		public DateTime Now()
		{
			var now = DateTime.UtcNow;
			if (now <= _LastTime)
				now = _LastTime.AddTicks(1);
			return _LastTime = now;
		}

		/// <summary>Whether a write asking for versioning keeps the older version, as the configuration says.</summary>
		public bool KeepsVersions(bool versioningEnabled)
		{
			return versioningEnabled && _Configuration.VersioningType != VersioningType.None;
		}

		public ServiceInformation GetServiceInformation()
		{
			var version = GetType().Assembly.GetName().Version.ToString();
			return new ServiceInformation
			{
				Version = version,
				WsdlVersion = version,
				SecurityEnabled = Url.StartsWith("https:", StringComparison.OrdinalIgnoreCase), // a server reached over https is taken to have security on
				Edition = "In-memory server " + Url
			};
		}

		public InterfaceVersionRange GetInterfaceInformation()
		{
			return new InterfaceVersionRange();
		}

		public Configuration GetConfiguration()
		{
			lock (Lock)
				return DtoCopy.DeepCopy(_Configuration);
		}

		public void UpdateConfiguration(Configuration configuration)
		{
			if (configuration == null)
				throw new ArgumentNullException(nameof(configuration));
			lock (Lock)
			{
				// like a server, it keeps the definitions ordered by key
				_Configuration = DtoCopy.DeepCopy(configuration);
				_Configuration.PartAttributes = _Configuration.PartAttributes.OrderBy(d => d.Key).ToArray();
				_Configuration.CharacteristicAttributes = _Configuration.CharacteristicAttributes.OrderBy(d => d.Key).ToArray();
			}
		}

		public Catalog[] GetCatalogs()
		{
			lock (Lock)
				return _Catalogs.Select(DtoCopy.Copy).ToArray();
		}

		/// <summary>
		/// Writes the name and valid attributes of each catalogue and the entries it carries (replaced by key, new
		/// keys added; entries it does not carry stay). A catalogue the server does not know yet is added.
		/// </summary>
		public void UpdateCatalogs(Catalog[] catalogs)
		{
			if (catalogs == null)
				throw new ArgumentNullException(nameof(catalogs));
			lock (Lock)
			{
				foreach (var catalog in catalogs.Where(c => c != null))
				{
					var stored = _Catalogs.FirstOrDefault(c => c.Uuid == catalog.Uuid);
					if (stored == null)
					{
						_Catalogs.Add(DtoCopy.Copy(catalog));
						continue;
					}

					stored.Name = catalog.Name;
					stored.ValidAttributes = catalog.ValidAttributes.ToArray();
					stored.CatalogEntries = MergeEntries(stored.CatalogEntries, catalog.CatalogEntries, true);
				}
			}
		}

		/// <summary>Adds entries to a catalogue; a key the catalogue has already is refused.</summary>
		public void CreateCatalogEntries(Guid catalogUuid, CatalogEntry[] entries)
		{
			if (entries == null)
				throw new ArgumentNullException(nameof(entries));
			lock (Lock)
			{
				var stored = _Catalogs.FirstOrDefault(c => c.Uuid == catalogUuid)
					?? throw new InvalidOperationException($"The catalogue {catalogUuid} does not exist.");
				stored.CatalogEntries = MergeEntries(stored.CatalogEntries, entries, false);
			}
		}

		private static CatalogEntry[] MergeEntries(CatalogEntry[] existing, CatalogEntry[] changes, bool replace)
		{
			var result = existing.ToList();
			foreach (var entry in changes.Where(e => e != null))
			{
				var index = result.FindIndex(e => e.Key == entry.Key);
				if (index >= 0 && !replace)
					throw new InvalidOperationException($"The catalogue has an entry with the key {entry.Key} already.");
				if (index >= 0)
					result[index] = DtoCopy.Copy(entry);
				else
					result.Add(DtoCopy.Copy(entry));
			}
			return result.ToArray();
		}
	}
}
