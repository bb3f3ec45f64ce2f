// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationSource<T> (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework
{
	using System;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler;
	using Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog;

	/// <summary>
	/// A configuration of type <typeparamref name="T"/>, given as an object or as a JSON tree, or loaded from a location.
	/// A tree (given or loaded) goes through the upgrade handler, then is read into <typeparamref name="T"/> once.
	/// </summary>
	public class ConfigurationSource<T>
	{
		private readonly IConfigurationLocation _Location;
		private readonly IUpgradeHandler _UpgradeHandler;
		private readonly IMessageLog _Logger = new Log4NetMessageLog("Conf.Source");
		private readonly object _Lock = new object();
		private bool _HasConfiguration;
		private T _Configuration;
		private JToken _Tree;
		private bool _TreeGiven;
		private Exception _Error;

		public ConfigurationSource(T configuration, IUpgradeHandler upgradeHandler)
			: this(configuration, null, upgradeHandler)
		{
		}

		public ConfigurationSource(T configuration, IConfigurationLocation location, IUpgradeHandler upgradeHandler)
		{
			_Configuration = configuration;
			_HasConfiguration = true;
			_Location = location;
			_UpgradeHandler = upgradeHandler;
		}

		public ConfigurationSource(IConfigurationLocation location, IUpgradeHandler upgradeHandler)
		{
			_Location = location ?? throw new ArgumentNullException(nameof(location));
			_UpgradeHandler = upgradeHandler;
		}

		public ConfigurationSource(JToken configurationTree, IUpgradeHandler upgradeHandler)
		{
			_Tree = configurationTree;
			_TreeGiven = true;
			_UpgradeHandler = upgradeHandler;
		}

		/// <summary>True when the configuration can be loaded and read (a missing one is valid and reads as default).</summary>
		public bool IsValidConfiguration
		{
			get
			{
				Resolve();
				return _Error == null;
			}
		}

		/// <summary>The configuration; default when the location holds none. Throws <see cref="ConfigException"/> when it is invalid.</summary>
		public T GetConfiguration()
		{
			Resolve();
			if (_Error != null)
			{
				throw ThrowHelper.Wrap(_Error);
			}

			return _Configuration;
		}

		/// <summary>The configuration as a JSON tree.</summary>
		public JToken GetConfigurationTree()
		{
			var configuration = GetConfiguration();
			return configuration == null ? JValue.CreateNull() : JToken.FromObject(configuration);
		}

		/// <summary>Stores the configuration in the location.</summary>
		public void SaveConfiguration()
		{
			if (_Location == null)
			{
				throw new InvalidOperationException("The configuration source has no location to save to.");
			}

			_Location.Store(GetConfigurationTree(), _Logger);
		}

		private void Resolve()
		{
			lock (_Lock)
			{
				if (_HasConfiguration)
				{
					return;
				}

				try
				{
					var tree = _TreeGiven ? _Tree : _Location.Load(_Logger);
					if (tree != null && tree.Type != JTokenType.Null && _UpgradeHandler != null)
					{
						tree = _UpgradeHandler.Upgrade(tree);
					}

					_Configuration = tree == null || tree.Type == JTokenType.Null ? default(T) : tree.ToObject<T>();
				}
				catch (JsonException ex)
				{
					_Error = new ConfigException("The configuration from " + (_Location?.GetDescription() ?? "the given tree") + " is not valid: " + ex.Message, ex);
				}
				catch (Exception ex)
				{
					_Error = ex;
				}

				_HasConfiguration = true;
			}
		}
	}
}
