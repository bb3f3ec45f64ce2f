/*
 * Holds the statistics and tolerance-limit settings that a connected database supplies, with
 * built-in defaults when nothing is loaded. Refresh replaces both from raw-data files of the
 * database, and Reset drops them. A custom tolerance configuration overrides the global one.
 * SaveToDatabase writes a tolerance configuration back. Database access goes through
 * RawDataConfigurationLocation over a fresh client factory for each call, and
 * PiWebSettingsJsonConverter handles JSON form.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Models;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration
{
	[JsonConverter(typeof(PiWebSettingsJsonConverter))]
	public class PiWebSettings
	{
		/// <summary>
		/// Evaluated once when the type is initialized. Later changes to
		/// InspectionPlanConfiguration do not affect it.
		/// </summary>
		public static readonly ToleranceLimitsConfiguration DefaultToleranceLimitsConfiguration = InspectionPlanConfiguration.Configuration.ToleranceLimitsConfiguration ?? ToleranceLimitsConfiguration.Default;

		private static readonly ILog _Log = LogManager.GetLogger("PiWebSettings");

		/// <summary>
		/// Null means "use StatisticsConfiguration.Default".
		/// </summary>
		private ConfigurationSource<StatisticsConfiguration> _StatisticsConfigurationSource;
		private ToleranceLimitsConfiguration _GlobalToleranceLimitsConfiguration;

		/// <summary>
		/// All three values start null, so the getters return their defaults.
		/// </summary>
		public PiWebSettings() : this(null, null, null)
		{
		}

		public PiWebSettings(
			StatisticsConfiguration statisticsConfiguration,
			ToleranceLimitsConfiguration customToleranceLimitsConfiguration,
			ToleranceLimitsConfiguration globalToleranceLimitsConfiguration)
		{
			StatisticsConfiguration = statisticsConfiguration;
			CustomToleranceLimitsConfiguration = customToleranceLimitsConfiguration;
			GlobalToleranceLimitsConfiguration = globalToleranceLimitsConfiguration;
		}

		[JsonProperty]
		public StatisticsConfiguration StatisticsConfiguration
		{
			// A missing source or a source yielding null both give the default.
			get => _StatisticsConfigurationSource?.GetConfiguration() ?? StatisticsConfiguration.Default;
			// Even a null value is wrapped, so the getter then falls through to the default via
			// GetConfiguration.
			private set => _StatisticsConfigurationSource = new ConfigurationSource<StatisticsConfiguration>(value, new StatisticsConfigurationUpgradeHandler());
		}

		[JsonIgnore]
		public ToleranceLimitsConfiguration ToleranceLimitsConfiguration => CustomToleranceLimitsConfiguration ?? GlobalToleranceLimitsConfiguration;

		[JsonProperty]
		public ToleranceLimitsConfiguration CustomToleranceLimitsConfiguration { get; set; }

		[JsonProperty]
		public ToleranceLimitsConfiguration GlobalToleranceLimitsConfiguration
		{
			// Setting null restores the static default.
			get => _GlobalToleranceLimitsConfiguration ?? DefaultToleranceLimitsConfiguration;
			private set => _GlobalToleranceLimitsConfiguration = value;
		}

		public void Refresh(DatabaseConnection connection, IQualityDatabaseFactory qualityDatabaseFactory)
		{
			// Exceptions here are logged by LoadFromDatabase and then propagate out of Refresh,
			// unlike the tolerance load below.
			_StatisticsConfigurationSource =
				LoadFromDatabase<StatisticsConfiguration>(connection, qualityDatabaseFactory, "Statistics.settings", new StatisticsConfigurationUpgradeHandler());
			// A null or valid source only warns when it yields no configuration. An invalid source
			// is logged as an error but kept, and the getter then returns whatever
			// GetConfiguration gives, or Default for null.
			if (_StatisticsConfigurationSource == null || _StatisticsConfigurationSource.IsValidConfiguration)
			{
				if (_StatisticsConfigurationSource?.GetConfiguration() == null)
				{
					_Log.Warn("No statistics configuration in QDB path Statistics.settings. Applying default settings.");
				}
			}
			else
			{
				_Log.Error(
					"Invalid statistics configuration. Machine and process distribution evaluation will fail, as well as all depended result computations.");
			}

			try
			{
				// Any failure in the tolerance load is swallowed. The global value becomes null
				// and the getter returns the static default.
				GlobalToleranceLimitsConfiguration =
					LoadFromDatabase<ToleranceLimitsConfiguration>(connection, qualityDatabaseFactory, ToleranceLimitsConfiguration.FileName)?.GetConfiguration();
			}
			catch
			{
				GlobalToleranceLimitsConfiguration = null;
			}
		}

		public void Reset()
		{
			// Clearing both fields returns every getter to its default;
			// CustomToleranceLimitsConfiguration is left as it is.
			_StatisticsConfigurationSource = null;
			_GlobalToleranceLimitsConfiguration = null;
		}

		private static ConfigurationSource<T> LoadFromDatabase<T>(DatabaseConnection connection, IQualityDatabaseFactory qualityDatabaseFactory, string fileName, IUpgradeHandler upgradeHandler = null)
		{
			try
			{
				// Each load builds its own location and client factory around the given
				// connection, with a login handler created without context.
				var configurationLocation = new RawDataConfigurationLocation(new ConnectionBasedRawDataServiceRestClientFactory(connection, qualityDatabaseFactory, LoginRequestHandlerFactory.CreateWithoutContext()), fileName, new TextJsonStreamConverter());
				return new ConfigurationSource<T>(configurationLocation, upgradeHandler);
			}
			catch (Exception ex)
			{
				_Log.Error("Exception while loading settings from database: " + fileName, ex);
				throw;
			}
		}

		/// <summary>
		/// Stores under ToleranceLimitsConfiguration.FileName, the same name that Refresh reads
		/// from.
		/// </summary>
		public void SaveToDatabase(AbstractInspectionPlanModel model, ToleranceLimitsConfiguration config)
		{
			SaveToDatabase(model, config, ToleranceLimitsConfiguration.FileName);
		}

		private void SaveToDatabase<T>(AbstractInspectionPlanModel model, T settings, string fileName, IUpgradeHandler upgradeHandler = null)
		{
			// Does nothing when the model is null or not connected.
			if (model != null && model.IsConnected)
			{
				try
				{
					var configurationLocation = new RawDataConfigurationLocation(new ConnectionBasedRawDataServiceRestClientFactory(model.Connection, model.QualityDatabaseFactory, LoginRequestHandlerFactory.CreateWithoutContext()), fileName, new TextJsonStreamConverter());
					var configurationSource = new ConfigurationSource<T>(settings, configurationLocation, upgradeHandler);
					// Errors are logged with the file name and rethrown to the caller.
					configurationSource.SaveConfiguration();
				}
				catch (Exception ex)
				{
					_Log.Error("Exception while saving settings to database: " + fileName, ex);
					throw;
				}
			}
		}
	}
}
