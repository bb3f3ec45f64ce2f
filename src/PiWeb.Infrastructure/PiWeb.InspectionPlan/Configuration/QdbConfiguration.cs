/*
 * Holds inspection plan settings read from QdbConfiguration.xml files and shares one instance
 * through the static Configuration property, which is loaded when the type is first initialised.
 * Loading checks the base directory, then the all-users settings directory, then the per-user
 * directory. Each file found replaces the previous result completely. The per-user file is used
 * only when no earlier file was loaded or the earlier one enables per-user configuration. Files
 * are read element by element through Deserialize, which also accepts older element names, and
 * Serialize writes the current values back to the per-user file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	[XmlRoot("QdbConfiguration")]
	public sealed class InspectionPlanConfiguration : ISerializable
	{
		#region Embedded types

		public enum AutoWarningLimitMode
		{
			None = 0,
			ByNominalValue = 1,
			ByMiddleOfTolerance = 2
		}

		public enum PiWebModeKind
		{
			Default,
			Valvivia
		}

		#endregion

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("InspectionPlanConfiguration");

		public static InspectionPlanConfiguration Configuration { get; private set; } = LoadConfiguration();

		#region Properties

		/// <summary>
		/// Compared case-insensitively, so part names that differ only in case are stored once.
		/// </summary>
		public HashSet<string> EagerlyFetchedParts { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// These defaults hold when no file exists and for any element missing from a loaded file,
		/// since LoadFrom deserializes into a freshly constructed instance.
		/// </summary>
		private InspectionPlanConfiguration()
		{
			EnablePerUserQdbConfiguration = true;
			SaveUpdateAttributesToPart = false;
			PiWebMode = PiWebModeKind.Default;
		}

		public bool EnablePerUserQdbConfiguration { get; set; }

		/// <summary>
		/// Stays null unless a loaded file contains one of the tolerance elements; Serialize then
		/// leaves them out.
		/// </summary>
		public ToleranceLimitsConfiguration ToleranceLimitsConfiguration { get; private set; }

		public bool SaveUpdateAttributesToPart { get; set; }

		public PiWebModeKind PiWebMode { get; set; }

		#endregion

		private static InspectionPlanConfiguration LoadConfiguration()
		{
			InspectionPlanConfiguration result = null;

			var path = Path.Combine(Directories.PiWebBaseDirectory, "QdbConfiguration.xml");
			if (File.Exists(path))
			{
				result = LoadFrom(path);
			}

			path = Path.Combine(Directories.PiWebAllUserSettingsDir, "QdbConfiguration.xml");
			if (File.Exists(path))
			{
				result = LoadFrom(path);
			}

			path = Directories.PiWebUserSettingsDir + "QdbConfiguration.xml";
			if (File.Exists(path))
			{
				// The base or all-users file decides through EnablePerUserQdbConfiguration whether
				// a per-user file may replace it; a per-user file with no earlier file is always
				// loaded.
				if (result == null || result.EnablePerUserQdbConfiguration)
				{
					result = LoadFrom(path);
				}
			}

			return result ?? new InspectionPlanConfiguration();
		}

		public static void ReLoadConfiguration()
		{
			Configuration = LoadConfiguration();
		}

		public static void RestoreDefaultConfiguration()
		{
			try
			{
				// Deleting the per-user file and reloading falls back to the base or all-users
				// settings, not necessarily the constructor defaults; a failed delete is logged
				// and the reload still runs.
				if (File.Exists(Directories.PiWebUserSettingsDir + "QdbConfiguration.xml"))
				{
					File.Delete(Directories.PiWebUserSettingsDir + "QdbConfiguration.xml");
				}
			}
			catch (Exception ex)
			{
				Log.Error($"Error restoring original QdbConfiguration - the settings file at \"{Directories.PiWebUserSettingsDir + "QdbConfiguration.xml"}\" could not be deleted!", ex);
			}

			Configuration = LoadConfiguration();
		}

		public static void SaveConfiguration()
		{
			// Writes to the per-user file, which a later load ignores when the base or all-users
			// file disables per-user configuration.
			Configuration.Save(Directories.PiWebUserSettingsDir + "QdbConfiguration.xml");
		}

		private static InspectionPlanConfiguration LoadFrom(string path)
		{
			var result = new InspectionPlanConfiguration();

			// A read or parse failure is logged, and the instance comes back with whatever was
			// read before the failure on top of the defaults, so a broken file does not stop
			// loading.
			try
			{
				if (File.Exists(path))
				{
					using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						Deserializer.CreateXmlStreamDeserializer(stream).Deserialize(result);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error($"Exception while loading a QdbConfiguration from path: {path}", ex);
			}

			return result;
		}

		private void Save(string path)
		{
			// FileMode.Create replaces an existing file, and FileShare.None keeps others from
			// opening it while it is written.
			using (var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
			using (var serializer = Serializer.CreateXmlStreamSerializer(stream))
			{
				Serialize(serializer);
			}
		}

		public void Serialize(IWritableNode node)
		{
			node.WriteBooleanElement("EnablePerUserQdbConfiguration", EnablePerUserQdbConfiguration);
			node.WriteEnumElement("PiWebMode", PiWebMode);
			node.WriteBooleanElement("SaveUpdateAttributesToPart", SaveUpdateAttributesToPart);
			// An empty set writes an empty string, which Deserialize turns back into no entries by
			// dropping blank parts.
			node.WriteStringElement("EagerlyFetchedParts", string.Join("|", EagerlyFetchedParts));
			if (ToleranceLimitsConfiguration != null)
			{
				node.WriteEnumElement("ToleranceUsageMode", ToleranceLimitsConfiguration.ToleranceUsageMode);
				// Only AutoLimit is kept, so the mode is written as ByNominalValue or None; a file
				// that says ByMiddleOfTolerance is saved back as ByNominalValue.
				node.WriteEnumElement("AutoWarningLimitMode", ToleranceLimitsConfiguration.WarningLimits.AutoLimit ? AutoWarningLimitMode.ByNominalValue : AutoWarningLimitMode.None);
				// Written in invariant culture so the stored number does not depend on the
				// machine's culture.
				node.WriteStringElement("AutoWarningLimitToleranceUsage", ToleranceLimitsConfiguration.WarningLimits.AutoLimitToleranceUsage.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		public bool Deserialize(IReadableNode node)
		{
			// Called for each element; recognised names return true and unknown ones false.
			// SpecialEvaluationMode and ValviviaMode are older ways to set PiWebMode, and
			// whichever of the three comes last in the file wins.
			switch (node.Name)
			{
				case "EnablePerUserQdbConfiguration":
					EnablePerUserQdbConfiguration = node.ReadBooleanElement();
					return true;
				case "SpecialEvaluationMode":
					PiWebMode = node.ReadStringElement() == "Valvivia" ? PiWebModeKind.Valvivia : PiWebModeKind.Default;
					return true;
				case "ValviviaMode":
					PiWebMode = node.ReadBooleanElement() ? PiWebModeKind.Valvivia : PiWebModeKind.Default;
					return true;
				case "SaveUpdateAttributesToPart":
					SaveUpdateAttributesToPart = node.ReadBooleanElement();
					return true;
				case "EagerlyFetchedParts":
					// Adds to the existing set rather than replacing it, so repeated elements
					// accumulate; blank parts from an empty string or a trailing '|' are skipped.
					EagerlyFetchedParts.UnionWith(node.ReadStringElement().Split('|').Where(p => !string.IsNullOrWhiteSpace(p)));
					return true;
				case "PiWebMode":
					PiWebMode = node.ReadEnumElement<PiWebModeKind>();
					return true;
				case "ToleranceUsageMode":
					var mode = node.ReadEnumElement<ToleranceUsageMode>();
					// The tolerance settings object is created by whichever tolerance element
					// appears first, so these elements can come in any order.
					if (ToleranceLimitsConfiguration == null)
						ToleranceLimitsConfiguration = new ToleranceLimitsConfiguration();
					ToleranceLimitsConfiguration.ToleranceUsageMode = mode;
					return true;
				case "AutoWarningLimitMode":
					var autoLimitMode = node.ReadEnumElement<AutoWarningLimitMode>();
					if (ToleranceLimitsConfiguration == null)
						ToleranceLimitsConfiguration = new ToleranceLimitsConfiguration();
					ToleranceLimitsConfiguration.WarningLimits.AutoLimit = autoLimitMode != AutoWarningLimitMode.None;
					return true;
				case "AutoWarningLimitToleranceUsage":
					// Clamped to the range 0 to 100: e.g. 150 is stored as 100 and -5 as 0.
					var autoLimitToleranceUsage = Math.Max(0, Math.Min(node.ReadDoubleElement(), 100));
					if (ToleranceLimitsConfiguration == null)
						ToleranceLimitsConfiguration = new ToleranceLimitsConfiguration();
					ToleranceLimitsConfiguration.WarningLimits.AutoLimitToleranceUsage = autoLimitToleranceUsage;
					return true;
				default:
					return false;
			}
		}
	}
}
