namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Environment;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location;
	using Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog;
	using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

	/// <summary>Runs alone: its tests change <see cref="InspectionPlanConfiguration.Configuration"/>, which other models read.</summary>
	[CollectionDefinition(nameof(SettingsTests), DisableParallelization = true)]
	public class SettingsCollection
	{
	}

	/// <summary>
	/// Joins the collection defined above, so these tests never run in parallel with each other.
	/// </summary>
	[Collection(nameof(SettingsTests))]
	public class SettingsTests
	{
		private static string BaseFile => Path.Combine(Directories.PiWebBaseDirectory, "QdbConfiguration.xml");

		private static string AllUsersFile => Path.Combine(Directories.PiWebAllUserSettingsDir, "QdbConfiguration.xml");

		private static string UserFile => Directories.PiWebUserSettingsDir + "QdbConfiguration.xml";

		/// <summary>
		/// Wraps elements in the root element, e.g. Qdb("&lt;A&gt;1&lt;/A&gt;") gives
		/// "&lt;QdbConfiguration&gt;&lt;A&gt;1&lt;/A&gt;&lt;/QdbConfiguration&gt;"; an empty string
		/// gives a root with no settings.
		/// </summary>
		private static string Qdb(string elements) => "<QdbConfiguration>" + elements + "</QdbConfiguration>";

		/// <summary>Points the PiWeb directories at a new folder for <paramref name="test"/>, then restores them and the configuration.</summary>
		private static void WithPiWebDirectories(Action test)
		{
			// Only reading the property matters here; KeepAlive just gives the value a use.
			GC.KeepAlive(PiWebSettings.DefaultToleranceLimitsConfiguration); // taken once, from the configuration as it was
			// The Guid gives every call its own root folder, so files written by an earlier run
			// cannot leak into this one.
			var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid())).FullName;
			Directories.PiWebBaseDirectory = Directory.CreateDirectory(Path.Combine(root, "base")).FullName;
			Directories.PiWebAllUserSettingsDir = Directory.CreateDirectory(Path.Combine(root, "all")).FullName;
			Directories.PiWebUserSettingsDir = Directory.CreateDirectory(Path.Combine(root, "user")).FullName;
			try
			{
				test();
			}
			finally
			{
				// The directories are cleared before the reload below, so the configuration is not
				// left built from the temporary files that are deleted next.
				Directories.PiWebBaseDirectory = Directories.PiWebAllUserSettingsDir = Directories.PiWebUserSettingsDir = null;
				InspectionPlanConfiguration.ReLoadConfiguration();
				// Recursive delete removes the three folders and every file the test wrote; being
				// in finally, it also runs when the test fails.
				Directory.Delete(root, true);
			}
		}

		/// <summary>
		/// Two locations made on the same connection with different file names write separate files
		/// on the same server.
		/// </summary>
		private static RawDataConfigurationLocation Location(DatabaseConnection connection, string fileName)
		{
			return new RawDataConfigurationLocation(new ConnectionBasedRawDataServiceRestClientFactory(connection, RawDataModelTests.Factory, EmptyLoginRequestHandler.Instance), fileName, new TextJsonStreamConverter());
		}

		[Fact]
		public void RawDataConfigurationLocation_StoresJsonOnTheRootPartAndLoadsItBack()
		{
			var connection = new DatabaseConnection("mem://settings-location", "test");
			var location = Location(connection, "My.settings");
			var log = new Log4NetMessageLog();
			// Nothing has been stored yet, so both the synchronous and the asynchronous load
			// return null.
			Assert.Null(location.Load(log));
			Assert.Null(location.LoadAsync(log).Result);

			// Store runs on a pool thread with a 10-second limit, so a Store that never returns
			// fails with this message instead of hanging the run.
			Assert.True(Task.Run(() => location.Store(JObject.Parse("{\"A\":1}"), log)).Wait(10000), "Store does not return");
			Assert.Equal("{\"A\":1}", location.Load(log).ToString(Formatting.None));
			// Overwrites the same file; the load further down expects the new value.
			location.StoreAsync(JObject.Parse("{\"A\":2}"), log).Wait();
			// A second file with a different name and a JSON array must not replace My.settings.
			Assert.True(Task.Run(() => Location(connection, "Other.settings").Store(new JArray(3), log)).Wait(10000), "Store does not return");

			Assert.Equal("{\"A\":2}", location.LoadAsync(log).Result.ToString(Formatting.None));
			using (var database = RawDataModelTests.Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				// Exactly two names are expected, so storing My.settings twice replaced its file
				// rather than adding another.
				var files = database.RawDataServiceRest.ListRawDataForParts(new[] { Guid.Empty }).Result;
				Assert.Equal("My.settings Other.settings", string.Join(" ", files.Select(f => f.FileName)));
			}
		}

		[Fact]
		public void PiWebSettings_SaveToDatabaseThenRefreshReadsTheServersToleranceLimits()
		{
			var (model, _, _) = RawDataModelTests.Connect("mem://settings-piweb");
			var settings = new PiWebSettings();
			// Non-default values, so the checks after Refresh can only pass if the values came
			// back from the server.
			var saved = new ToleranceLimitsConfiguration { ToleranceUsageMode = ToleranceUsageMode.RelativeToMiddleOfTolerance };
			saved.WarningLimits.AutoLimitToleranceUsage = 75;

			settings.SaveToDatabase(model, saved);
			settings.Refresh(model.Connection, model.QualityDatabaseFactory);

			Assert.Equal(ToleranceUsageMode.RelativeToMiddleOfTolerance, settings.ToleranceLimitsConfiguration.ToleranceUsageMode);
			Assert.Equal(75, settings.GlobalToleranceLimitsConfiguration.WarningLimits.AutoLimitToleranceUsage);
			settings.Reset();
			// Assert.Same checks the reference, so Reset hands back the shared default instance
			// rather than a copy.
			Assert.Same(PiWebSettings.DefaultToleranceLimitsConfiguration, settings.ToleranceLimitsConfiguration);
		}

		[Fact]
		public void PiWebSettings_RefreshWithInvalidSettingsOnTheServerTakesTheDefault()
		{
			var (model, _, _) = RawDataModelTests.Connect("mem://settings-piweb-invalid");
			// Uses the tolerance limits file name so Refresh reads this entry.
			var info = new RawDataInformation(RawDataTargetEntity.CreateForPart(Guid.Empty), -1) { FileName = ToleranceLimitsConfiguration.FileName };
			using (var database = RawDataModelTests.Factory.CreateQualityDatabase(model.Connection, EmptyLoginRequestHandler.Instance))
			{
				// The bytes are not valid JSON.
				database.RawDataServiceRest.CreateRawData(info, Encoding.UTF8.GetBytes("{ not json")).Wait();
			}
			var settings = new PiWebSettings();

			settings.Refresh(model.Connection, model.QualityDatabaseFactory);

			// Refresh falls back to the default instance instead of throwing on the broken file.
			Assert.Same(PiWebSettings.DefaultToleranceLimitsConfiguration, settings.ToleranceLimitsConfiguration);
		}

		[Fact]
		public void PiWebSettingsJsonConverter_RoundTripsTheToleranceLimits()
		{
			var custom = new ToleranceLimitsConfiguration { ToleranceUsageMode = ToleranceUsageMode.RelativeToMiddleOfTolerance };
			var global = new ToleranceLimitsConfiguration();
			global.WarningLimits.AutoLimit = true;

			var json = JsonConvert.SerializeObject(new PiWebSettings(null, custom, global));
			var read = JsonConvert.DeserializeObject<PiWebSettings>(json);

			Assert.Equal(ToleranceUsageMode.RelativeToMiddleOfTolerance, read.ToleranceLimitsConfiguration.ToleranceUsageMode);
			Assert.True(read.GlobalToleranceLimitsConfiguration.WarningLimits.AutoLimit);
			// Read back non-null even though the first constructor argument was null.
			Assert.NotNull(read.StatisticsConfiguration);
			// Serializing what was read gives the identical string.
			Assert.Equal(json, JsonConvert.SerializeObject(read));
			// Substring(1) drops the opening brace, so an unknown property with a nested array is
			// put in front of the known ones; the reader must skip it and still read them.
			var newer = JsonConvert.DeserializeObject<PiWebSettings>("{\"Newer\":{\"Limits\":[1]}," + json.Substring(1));
			Assert.True(newer.GlobalToleranceLimitsConfiguration.WarningLimits.AutoLimit);
		}

		/// <summary>
		/// Both higher files set EagerlyFetchedParts, so the base file's value is never expected:
		/// the user file wins when per-user settings are on, the all-users file when off.
		/// </summary>
		[Theory]
		[InlineData(true, "User")]
		[InlineData(false, "AllUsers")]
		public void Configuration_IsReadFromThePiWebDirectoriesWithPerUserSettingsOnOrOff(bool perUser, string expected)
		{
			WithPiWebDirectories(() =>
			{
				File.WriteAllText(BaseFile, Qdb("<EagerlyFetchedParts>Base</EagerlyFetchedParts>"));
				// bool.ToString gives "True" or "False"; ToLower turns them into the lower-case
				// XML booleans.
				File.WriteAllText(AllUsersFile, Qdb($"<EnablePerUserQdbConfiguration>{perUser.ToString().ToLower()}</EnablePerUserQdbConfiguration><EagerlyFetchedParts>AllUsers</EagerlyFetchedParts>"));
				File.WriteAllText(UserFile, Qdb("<EagerlyFetchedParts>User</EagerlyFetchedParts>"));

				// The configuration is static, so it only sees the new files after a reload.
				InspectionPlanConfiguration.ReLoadConfiguration();

				// Single also checks that the values from the three files are not merged.
				Assert.Equal(expected, InspectionPlanConfiguration.Configuration.EagerlyFetchedParts.Single());
			});
		}

		[Fact]
		public void SaveConfiguration_WritesWhatReLoadReadsAndRestoreDefaultDeletesIt()
		{
			WithPiWebDirectories(() =>
			{
				// "A|B" is read back as the two parts A and B; ByMiddleOfTolerance shows up
				// further down as AutoLimit being true.
				File.WriteAllText(BaseFile, Qdb("<PiWebMode>Valvivia</PiWebMode><SaveUpdateAttributesToPart>true</SaveUpdateAttributesToPart><EagerlyFetchedParts>A|B</EagerlyFetchedParts>"
					+ "<ToleranceUsageMode>RelativeToMiddleOfTolerance</ToleranceUsageMode><AutoWarningLimitMode>ByMiddleOfTolerance</AutoWarningLimitMode><AutoWarningLimitToleranceUsage>80.5</AutoWarningLimitToleranceUsage>"));
				InspectionPlanConfiguration.ReLoadConfiguration();
				// With the base file deleted, the reload below can only get these values from the
				// file SaveConfiguration wrote.
				InspectionPlanConfiguration.SaveConfiguration();
				File.Delete(BaseFile);

				InspectionPlanConfiguration.ReLoadConfiguration();

				var configuration = InspectionPlanConfiguration.Configuration;
				Assert.Equal(InspectionPlanConfiguration.PiWebModeKind.Valvivia, configuration.PiWebMode);
				Assert.True(configuration.SaveUpdateAttributesToPart);
				// Sorted, so the check does not depend on the order the parts come back in.
				Assert.Equal(new[] { "A", "B" }, configuration.EagerlyFetchedParts.OrderBy(p => p));
				Assert.Equal(ToleranceUsageMode.RelativeToMiddleOfTolerance, configuration.ToleranceLimitsConfiguration.ToleranceUsageMode);
				Assert.True(configuration.ToleranceLimitsConfiguration.WarningLimits.AutoLimit);
				Assert.Equal(80.5, configuration.ToleranceLimitsConfiguration.WarningLimits.AutoLimitToleranceUsage);

				InspectionPlanConfiguration.RestoreDefaultConfiguration();
				// RestoreDefaultConfiguration removes the user file, and the configuration falls
				// back to the default mode with no parts.
				Assert.False(File.Exists(UserFile));
				Assert.Equal(InspectionPlanConfiguration.PiWebModeKind.Default, InspectionPlanConfiguration.Configuration.PiWebMode);
				Assert.Empty(InspectionPlanConfiguration.Configuration.EagerlyFetchedParts);
			});
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void EagerlyFetchedParts_MakeTheModelFetchThePartsWholeSubtree(bool eager)
		{
			// The URL includes the case, so the two cases use separate servers and do not create
			// the same parts twice.
			var connection = new DatabaseConnection("mem://settings-eager-" + eager, "test");
			var engine = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Engine"));
			var head = engine + new PathElement(InspectionPlanEntity.Part, "Head");
			using (var database = RawDataModelTests.Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				// Engine, Engine/Head and Engine/Head/Valve: a part three levels deep.
				var paths = new[] { engine, head, head + new PathElement(InspectionPlanEntity.Part, "Valve") };
				database.DataServiceRest.CreateParts(paths.Select(p => new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = p }).ToArray()).Wait();
			}
			WithPiWebDirectories(() =>
			{
				File.WriteAllText(BaseFile, Qdb(eager ? "<EagerlyFetchedParts>Engine</EagerlyFetchedParts>" : ""));
				InspectionPlanConfiguration.ReLoadConfiguration();
				// Created and connected only after the reload, so the model sees the configuration
				// written for this case.
				var model = new InspectionPlanModel(RawDataModelTests.Factory);
				model.Connect(connection);

				// Only Head is returned, because Valve is a grandchild of Engine.
				Assert.Equal("Head", model.GetChildren(engine, true).Single().Path.Name);

				// When Engine is fetched eagerly, its whole subtree is loaded, so Head needs no
				// further fetch; without it, Head still does.
				Assert.Equal(!eager, model.NeedFetch(head, false));
			});
		}
	}
}
