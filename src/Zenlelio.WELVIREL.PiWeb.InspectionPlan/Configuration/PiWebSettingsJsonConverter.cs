/*
 * Converts PiWebSettings to and from a JSON object with three named properties. Statistics pass
 * through a ConfigurationSource with the statistics upgrade handler in both directions, while
 * tolerance limits use the serializer directly. Reading ignores unknown properties and leaves
 * missing ones null, so PiWebSettings supplies their defaults.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration
{
	public class PiWebSettingsJsonConverter : JsonConverter
	{
		/// <summary>
		/// These strings are the JSON property names used both in reading and in writing.
		/// </summary>
		private const string StatisticsConfiguration = "StatisticsConfiguration";
		private const string CustomToleranceLimitsConfiguration = "CustomToleranceLimitsConfiguration";
		private const string GlobalToleranceLimitsConfiguration = "GlobalToleranceLimitsConfiguration";

		public override bool CanConvert(Type objectType)
		{
			return typeof(PiWebSettings) == objectType;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			StatisticsConfiguration statisticsConfiguration = null;
			ToleranceLimitsConfiguration customToleranceLimitsConfiguration = null;
			ToleranceLimitsConfiguration globalToleranceLimitsConfiguration = null;
			// The loop reads property names until a token that is not one, normally the closing
			// EndObject, ends it.
			while (reader.Read())
			{
				if (reader.TokenType != JsonToken.PropertyName)
				{
					break;
				}
				switch (reader.Value.ToString())
				{
					case StatisticsConfiguration:
						// Moves from the property name onto its value before deserializing.
						reader.Read();
						// An invalid stored statistics tree yields null here rather than an error,
						// so the settings fall back to StatisticsConfiguration.Default.
						statisticsConfiguration = DeserializeConfiguration<StatisticsConfiguration>(reader, new StatisticsConfigurationUpgradeHandler());
						break;
					case CustomToleranceLimitsConfiguration:
						reader.Read();
						customToleranceLimitsConfiguration = serializer.Deserialize<ToleranceLimitsConfiguration>(reader);
						break;
					case GlobalToleranceLimitsConfiguration:
						reader.Read();
						globalToleranceLimitsConfiguration = serializer.Deserialize<ToleranceLimitsConfiguration>(reader);
						break;
					default:
						// Unknown properties are skipped with their whole value. For example, in
						// {"X":[1,2],"CustomToleranceLimitsConfiguration":{...}} only the custom
						// limits are read.
						reader.Skip();
						break;
				}
			}
			return new PiWebSettings(statisticsConfiguration, customToleranceLimitsConfiguration, globalToleranceLimitsConfiguration);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var settings = value as PiWebSettings;
			if (settings == null)
			{
				// Any other value type produces no output at all.
				return;
			}
			writer.WriteStartObject();
			// A failure while producing the statistics tree is swallowed so that the tolerance
			// properties are still written.
			try
			{
				var configuration = settings.StatisticsConfiguration;
				writer.WritePropertyName(StatisticsConfiguration);
				SerializeConfiguration(writer, configuration, new StatisticsConfigurationUpgradeHandler());
			}
			catch (Exception)
			{
				//ignore 
			}
			writer.WritePropertyName(CustomToleranceLimitsConfiguration);
			serializer.Serialize(writer, settings.CustomToleranceLimitsConfiguration);
			writer.WritePropertyName(GlobalToleranceLimitsConfiguration);
			// Written through the getter, so a default global configuration is serialized
			// explicitly rather than as null.
			serializer.Serialize(writer, settings.GlobalToleranceLimitsConfiguration);
			writer.WriteEndObject();
		}

		private T DeserializeConfiguration<T>(JsonReader jsonReader, IUpgradeHandler upgradeHandler)
		{
			// JToken.Load consumes the whole value at the reader's position, leaving the reader on
			// its last token for the loop's next Read.
			var configurationSource = new ConfigurationSource<T>(JToken.Load(jsonReader), upgradeHandler);
			if (!configurationSource.IsValidConfiguration)
			{
				return default(T);
			}
			return configurationSource.GetConfiguration();

		}

		private void SerializeConfiguration<T>(JsonWriter jsonWriter, T configuration, IUpgradeHandler upgradeHandler)
		{
			var configurationSource = new ConfigurationSource<T>(configuration, upgradeHandler);
			// The tree comes from the source and not from serializing the object directly.
			configurationSource.GetConfigurationTree().WriteTo(jsonWriter);
		}
	}
}
