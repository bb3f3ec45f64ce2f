/*
 * Tests MergingInspectionPlanModel, which lays an offline import over a connected, writable base
 * model. Each test seeds a server with Engine and its characteristics Bore, Shaft and Hole. The
 * import changes Bore, repeats Engine and Shaft unchanged, leaves Hole out, and adds a part Gear
 * whose Tooth points at a catalogue entry Y that the server lacks. The tests check item statuses,
 * creation and update options, rounding, custom non-merge keys, log entries, merges stacked on
 * merges, and the display modes of FilteredMergingInspectionPlanModel. ApplyChangesToBaseModel
 * writes the merge back, and a fresh model then reads the server to confirm it.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;
	using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

	public class MergingInspectionPlanModelTests
	{
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();
		/// <summary>
		/// Both catalogue uuids are new for each run and shared by the configuration, the seeded
		/// catalogues and the import.
		/// </summary>
		private static readonly Guid CatalogUuid = Guid.NewGuid();
		private static readonly Guid ManualUuid = Guid.NewGuid();
		private static readonly PathInformation Engine = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Engine"));
		/// <summary>
		/// Child paths are built by appending an element to Engine or Gear.
		/// </summary>
		private static readonly PathInformation Bore = Engine + new PathElement(InspectionPlanEntity.Characteristic, "Bore");
		private static readonly PathInformation Shaft = Engine + new PathElement(InspectionPlanEntity.Characteristic, "Shaft");
		private static readonly PathInformation Hole = Engine + new PathElement(InspectionPlanEntity.Characteristic, "Hole");
		private static readonly PathInformation Gear = Engine + new PathElement(InspectionPlanEntity.Part, "Gear");
		private static readonly PathInformation Tooth = Gear + new PathElement(InspectionPlanEntity.Characteristic, "Tooth");

		private static Configuration CreateConfiguration()
		{
			return new Configuration
			{
				PartAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition { Key = 1001, Type = AttributeType.AlphaNumeric } },
				CharacteristicAttributes = new AbstractAttributeDefinition[]
				{
					new AttributeDefinition { Key = 2101, Type = AttributeType.Float },
					new CatalogAttributeDefinition { Key = 2005, Catalog = CatalogUuid },
					new CatalogAttributeDefinition { Key = 2583, Catalog = ManualUuid }
				}
			};
		}

		private static Catalog CreateCatalog(params string[] names)
		{
			// Keys start at 0 here, so X = 0 and Y = 1.
			var entries = names.Select((n, i) => new CatalogEntry { Key = (short)i, Attributes = new[] { new Attribute(2005, n) } });
			// The server and the import use the same catalogue uuid, so the import's version with
			// Y extends the server's catalogue.
			return new Catalog { Uuid = CatalogUuid, Name = "Direction", ValidAttributes = new ushort[] { 2005 }, CatalogEntries = entries.ToArray() };
		}

		// Server: Engine (1001=E1) with Bore (2101=1.5), Shaft (2101=2) and Hole; catalogue "Direction" with X.
		private static DatabaseConnection Seed(string url)
		{
			var connection = new DatabaseConnection(url, "test");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				var rest = database.DataServiceRest;
				rest.UpdateConfiguration(CreateConfiguration()).Wait();
				rest.UpdateCatalogs(new[] { CreateCatalog("X") }).Wait();
				rest.CreateParts(new[] { new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = Engine, Attributes = new[] { new Attribute(1001, "E1") } } }).Wait();
				rest.CreateCharacteristics(new[]
				{
					new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = Bore, Attributes = new[] { new Attribute(2101, "1.5") } },
					new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = Shaft, Attributes = new[] { new Attribute(2101, "2") } },
					new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = Hole }
				}).Wait();
			}
			return connection;
		}

		// Import: Engine unchanged, Bore changed to 1.75, Shaft unchanged, new part Gear with new Tooth pointing to the new catalogue entry Y.
		private static OfflineInspectionPlanModel CreateImport(double bore = 1.75, string gear = "G1")
		{
			// The import's catalogue has X and Y, and Tooth takes CatalogEntries[1], which is Y.
			var catalogs = new CatalogCollection(new[] { CreateCatalog("X", "Y") });
			var import = new OfflineInspectionPlanModel(Factory, CreateConfiguration(), catalogs);
			import.AddRange(new[]
			{
				new SimpleInspectionPlanEntity(PathInformation.Root, InspectionPlanEntity.Part),
				Entity(Engine, 1001, "E1"),
				Entity(Bore, 2101, bore),
				Entity(Shaft, 2101, 2.0),
				Entity(Gear, 1001, gear),
				Entity(Tooth, 2005, catalogs.First().CatalogEntries[1])
			});
			return import;
		}

		private static SimpleInspectionPlanEntity Entity(PathInformation path, ushort key, object value)
		{
			// Each test entity carries exactly one attribute, and its type comes from its path.
			return new SimpleInspectionPlanEntity(Guid.NewGuid(), 0, DateTime.UtcNow, "", path, path.Type, new Dictionary<ushort, object> { { key, value } });
		}

		private static WritableInspectionPlanModel Connect(DatabaseConnection connection)
		{
			var model = new InspectionPlanModel(Factory);
			model.Connect(connection);
			// The whole server plan is loaded before the model is wrapped as writable, so the
			// merge sees every base item.
			model.FetchAll();
			return new WritableInspectionPlanModel(model);
		}

		private static string Names(IEnumerable<IInspectionPlanEntity> entities) => FilteringInspectionPlanModelTests.Names(entities);

		/// <summary>
		/// Matches every entity, has no root and never raises Changed. Wrapping the base with it
		/// must leave the merge results unchanged.
		/// </summary>
		private sealed class AllFilter : IFilter
		{
			public event EventHandler<EventArgs> Changed { add { } remove { } }
			public PathInformation Root => null;
			public void BeginFilterOperation() { }
			public void EndFilterOperation() { }
			public bool IsDirectMatch(IInspectionPlanEntity entity) => true;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ApplyChangesToBaseModel_WritesNewAndChangedItemsAndCatalogueEntries(bool behindFilter)
		{
			var connection = Seed("mem://merge-apply-" + behindFilter);
			var writable = Connect(connection);
			// Each data row merges over a different base, the writable model directly or behind
			// the all-matching filter, and both must give the same results.
			IAbstractInspectionPlanModel baseModel = behindFilter ? new FilteringInspectionPlanModel(writable, new AllFilter()) : (IAbstractInspectionPlanModel)writable;
			var merging = new MergingInspectionPlanModel(baseModel, CreateImport());

			// Engine and Shaft match the server, so they are unchanged; Hole is absent from the
			// import and stays unchanged too. Bore's value differs, so it is merged, and Tooth is
			// new.
			Assert.Equal(MergedItemStatus.UnchangedItem, merging.GetEntityStatus(Engine));
			Assert.Equal(MergedItemStatus.MergedItem, merging.GetEntityStatus(Bore));
			Assert.Equal(MergedItemStatus.UnchangedItem, merging.GetEntityStatus(Shaft));
			Assert.Equal(MergedItemStatus.UnchangedItem, merging.GetEntityStatus(Hole));
			Assert.Equal(MergedItemStatus.NewItem, merging.GetEntityStatus(Tooth));
			Assert.Equal(1.75, merging[Bore][2101]);
			// Looking up by the base item's uuid returns the merged values as well.
			Assert.Equal(1.75, merging[writable[Bore].Uuid][2101]);
			Assert.Equal("Bore,Gear,Hole,Shaft", Names(merging.GetChildren(Engine, true)));
			Assert.Equal(InspectionPlanEntityChildrenState.HasChildren, merging.HasChildren(Gear));
			Assert.Equal("Bore,Engine,Gear,Hole,Shaft,Tooth", Names(merging.EnumerateDescendants(PathInformation.Root, EnumerationMode.AllBreadthFirst, false)));
			Assert.Equal("Gear,Tooth", Names(merging.GetItemsToAdd(EnumerationMode.AllBreadthFirst)));
			Assert.Equal("Bore", Names(merging.GetItemsToUpdate(EnumerationMode.AllBreadthFirst)));
			// Each changed attribute is reported as "key: old => new".
			Assert.Equal("2101: 1.5 => 1.75", merging.GetUpdatedAttributesInfo(merging.OverlayModel[Bore]));

			// The writes go to the server, and a new model then reads them back to check.
			merging.ApplyChangesToBaseModel();

			var fresh = new InspectionPlanModel(Factory);
			fresh.Connect(connection);
			fresh.FetchAll();
			Assert.Equal(1.75, fresh[Bore][2101]);
			Assert.Equal("G1", fresh[Gear][1001]);
			Assert.Equal("Y", fresh[Tooth].GetString(2005));
			// Applying the merge added Y to the server's catalogue.
			Assert.Equal("X,Y", string.Join(",", fresh.Catalogs.Single().CatalogEntries.Select(e => e.ToString())));
		}

		[Theory]
		[InlineData(false, true, true, "Bore,Hole,Shaft", "", "Bore")]
		[InlineData(true, false, true, "Bore,Gear,Hole,Shaft", "Gear", "Bore")]
		[InlineData(true, true, false, "Bore,Gear,Hole,Shaft", "Gear,Tooth", "")]
		public void Options_SwitchCreationAndUpdates(bool newParts, bool newCharacteristics, bool update, string children, string toAdd, string toUpdate)
		{
			// With newParts off, Gear and its Tooth are missing. With newCharacteristics off, Gear
			// is added without Tooth. With update off, Bore keeps 1.5 and counts as unchanged.
			var options = new MergingModelOptions { CreateNewParts = newParts, CreateNewCharacteristics = newCharacteristics, UpdateExistingItems = update };
			var merging = new MergingInspectionPlanModel(Connect(Seed("mem://merge-options-" + newParts + newCharacteristics + update)), CreateImport(), options);

			Assert.Equal(children, Names(merging.GetChildren(Engine, false)));
			Assert.Equal(toAdd, Names(merging.GetItemsToAdd(EnumerationMode.AllBreadthFirst)));
			Assert.Equal(toUpdate, Names(merging.GetItemsToUpdate(EnumerationMode.AllBreadthFirst)));
			Assert.Equal(update ? 1.75 : 1.5, merging[Bore][2101]);
			Assert.Equal(update ? MergedItemStatus.MergedItem : MergedItemStatus.UnchangedItem, merging.GetEntityStatus(Bore));
			// Tooth is a new characteristic inside a new part, so it appears only when both kinds
			// of creation are allowed.
			Assert.Equal(newParts && newCharacteristics, merging[Tooth] != null);
		}

		[Theory]
		[InlineData(1.7504, false, 3, false)]
		[InlineData(1.7504, true, 3, true)]
		public void IsEqual_RoundsOnlyWhenEnabled(double bore, bool rounding, int decimals, bool equal)
		{
			var options = new MergingModelOptions { EnableRoundingForValueComparison = rounding, DecimalPlacesForValueComparison = decimals };
			var merging = new MergingInspectionPlanModel(Connect(Seed("mem://merge-round-" + bore + rounding + decimals)), CreateImport(bore), options);

			// 1.7504 and 1.75 differ, but at three decimals they round to the same value; the
			// merge counts them equal only when rounding is on.
			Assert.Equal(equal, merging.IsEqual(CreateImport()[Bore], merging.OverlayModel[Bore]));
		}

		[Fact]
		public void CustomMergeBehavior_KeepsExcludedAttributes()
		{
			var options = new MergingModelOptions();
			// 2101 is excluded for characteristics, so Bore keeps the server's 1.5.
			options.SetAttributeMergeBehavior(InspectionPlanEntity.Characteristic, AttributeMergeBehavior.Custom, new ushort[] { 2101 });
			var merging = new MergingInspectionPlanModel(Connect(Seed("mem://merge-custom")), CreateImport(), options);

			Assert.Equal(1.5, merging[Bore][2101]);
			Assert.Equal(MergedItemStatus.UnchangedItem, merging.GetEntityStatus(Bore));
			Assert.Equal("", merging.GetUpdatedAttributesInfo(merging.OverlayModel[Bore]));
			// The excluded key is also ignored when comparing, so the info text is empty and the
			// two items compare equal.
			Assert.True(merging.IsEqual(merging[Bore], merging.OverlayModel[Bore]));
		}

		[Theory]
		[InlineData(false, true, MergedItemStatus.MergedItem)]
		[InlineData(false, false, MergedItemStatus.UnchangedItem)]
		[InlineData(true, true, MergedItemStatus.UnchangedItem)]
		public void ManualToleranceInput_SetCountsAsPseudoChange(bool respect, bool pseudoChange, MergedItemStatus status)
		{
			var connection = Seed("mem://merge-manual-" + respect + pseudoChange);
			var bolt = Engine + new PathElement(InspectionPlanEntity.Characteristic, "Bolt");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				// A second catalogue for 2583 is written, with entries 0 "not defined" and 1
				// "yes", and Bolt is seeded with value 1.
				var entries = new[] { "not defined", "yes" }.Select((n, i) => new CatalogEntry { Key = (short)i, Attributes = new[] { new Attribute(2583, n) } }).ToArray();
				database.DataServiceRest.UpdateCatalogs(new[] { CreateCatalog("X"), new Catalog { Uuid = ManualUuid, ValidAttributes = new ushort[] { 2583 }, CatalogEntries = entries } }).Wait();
				database.DataServiceRest.CreateCharacteristics(new[] { new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = bolt, Attributes = new[] { new Attribute(2583, "1") } } }).Wait();
			}
			var writable = Connect(connection);
			// Bolt is added to the import with the same 2583 value the server has, so no value
			// differs.
			var import = CreateImport();
			import.Add(Entity(bolt, 2583, writable[bolt][2583]));
			var merging = new MergingInspectionPlanModel(writable, import, new MergingModelOptions { RespectAttributeManualToleranceInput = respect });

			// Without RespectAttributeManualToleranceInput, the third argument decides between
			// merged and unchanged. With it, Bolt stays unchanged even when that argument is true.
			Assert.Equal(status, merging.GetEntityStatus(bolt, false, pseudoChange));
		}

		[Fact]
		public void CreateImportLogEntries_ReportsDetectedItemsAndRestoresOptions()
		{
			// Warning maps to LogState.Warning, Info to Success and Error to Failure, giving the
			// three states asserted below.
			var options = new MergingModelOptions { CreateNewParts = false, NewPartsAction = ItemsAction.Warning, NewCharacteristicsAction = ItemsAction.Info, ExistingItemsAction = ItemsAction.Error };
			var log = new ImportLog();
			var merging = new MergingInspectionPlanModel(Connect(Seed("mem://merge-log")), CreateImport(), options, log);

			merging.CreateImportLogEntriesForAddedOrUpdatedItems(null);

			// One entry each for parts, characteristics and existing items, in that order.
			Assert.Equal(new[] { LogState.Warning, LogState.Success, LogState.Failure }, log.Items.Select(i => i.State).ToArray());
			Assert.Contains("parts were detected but not added:", log.Items[0].Message);
			// Gear is listed by path as detected but not added, since CreateNewParts is off.
			Assert.EndsWith("/Engine/Gear/", log.Items[0].Message);
			Assert.Contains("characteristics were added:", log.Items[1].Message);
			Assert.Contains("were detected and used:", log.Items[2].Message);
			Assert.Contains("/Engine/Bore (2101: 1.5 => 1.75)", log.Items[2].Message);
			// After the log is written, the options read as before.
			Assert.False(merging.Options.CreateNewParts);
		}

		[Fact]
		public void MergingOverMerging_ReadsThroughBothImports()
		{
			var writable = Connect(Seed("mem://merge-chain"));
			var inner = new MergingInspectionPlanModel(writable, CreateImport());
			// The outer import changes Gear to G2 and keeps Bore at 1.75.
			var outer = new MergingInspectionPlanModel(inner, CreateImport(1.75, "G2"));

			Assert.Equal("G2", outer[Gear][1001]);
			Assert.Equal(1.75, outer[Bore][2101]);
			// Measured against the inner merge, Bore is unchanged and Gear is merged (G1 to G2).
			Assert.Equal(MergedItemStatus.UnchangedItem, outer.GetEntityStatus(Bore));
			Assert.Equal(MergedItemStatus.MergedItem, outer.GetEntityStatus(Gear));
			// With true, the status is measured against the bottom base instead, where Gear is new
			// and Bore is merged.
			Assert.Equal(MergedItemStatus.NewItem, outer.GetEntityStatus(Gear, true));
			Assert.Equal(MergedItemStatus.MergedItem, outer.GetEntityStatus(Bore, true));
			// With true, the base entity comes from the bottom model and holds the server's 1.5.
			Assert.Equal(1.5, outer.GetBaseEntity(Bore, true)[2101]);
			// Bore has a different uuid on each of the three levels.
			Assert.Equal(3, outer.CollectPathGuids(Bore).Distinct().Count());
			// Applying is refused while the base is itself a merge.
			Assert.Throws<InvalidOperationException>(() => outer.ApplyChangesToBaseModel());
		}

		[Fact]
		public void Refuses_ConnectAndUnconnectedBase()
		{
			// A merge can be built with a null import.
			var merging = new MergingInspectionPlanModel(Connect(Seed("mem://merge-refuse")), null);

			// Connect is not supported on a merge.
			Assert.Throws<NotSupportedException>(() => merging.Connect(new DatabaseConnection("mem://merge-refuse", "test")));
			// A base that is not connected is refused at construction.
			Assert.Throws<InvalidOperationException>(() => new MergingInspectionPlanModel(new InspectionPlanModel(Factory), CreateImport()));
		}

		[Theory]
		[InlineData(MerginModelDisplayModes.None, "")]
		[InlineData(MerginModelDisplayModes.DisplayNewItems, "Gear")]
		[InlineData(MerginModelDisplayModes.DisplayChangedItems, "Bore")]
		[InlineData(MerginModelDisplayModes.DisplayUnchangedInFileItems, "Shaft")]
		[InlineData(MerginModelDisplayModes.DisplayUnchangedNotInFileItems, "Hole")]
		[InlineData(MerginModelDisplayModes.DisplayDroppedItems, "Shaft")]
		public void FilteredMerging_ShowsOnlyTheChosenKindsOfChange(MerginModelDisplayModes modes, string children)
		{
			var merging = new MergingInspectionPlanModel(Connect(Seed("mem://merge-display-" + modes)), CreateImport());
			// Shaft is marked as dropped. With HideFilteredItems on, only the children chosen by
			// the display mode are listed, and Shaft appears both as unchanged in the file and as
			// dropped.
			var display = new FilteredMergingInspectionPlanModel(merging) { HideFilteredItems = true, DisplayModes = modes, DroppedPaths = new HashSet<PathInformation> { Shaft } };

			Assert.Equal(children, Names(display.GetChildren(Engine, true)));
			// The root lists Engine only when something below it is shown.
			Assert.Equal(children == "" ? "" : "Engine", Names(display.GetChildren(PathInformation.Root, true)));

			// ShowAllInspectionPlanEntities brings back all four children, whatever the display
			// modes.
			display.ShowAllInspectionPlanEntities = true;
			display.DisplayModes = modes | MerginModelDisplayModes.DisplayDroppedItems;
			display.DroppedPaths = null;
			Assert.Equal("Bore,Gear,Hole,Shaft", Names(display.GetChildren(Engine, true)));
		}

		[Fact]
		public void FilteredMerging_OverMergingModel_ShowsItemsNewToTheLeafAsNew()
		{
			var inner = new MergingInspectionPlanModel(Connect(Seed("mem://merge-display-chain")), CreateImport());
			var outer = new MergingInspectionPlanModel(inner, CreateImport(1.75, "G2"));
			var display = new FilteredMergingInspectionPlanModel(outer) { HideFilteredItems = true, DisplayModes = MerginModelDisplayModes.DisplayNewItems };

			// Gear is merged relative to the inner merge but new relative to the bottom base, and
			// this display lists it as new.
			Assert.Equal("Gear", Names(display.GetChildren(Engine, true)));
			Assert.Equal("Tooth", Names(display.GetChildren(Gear, true)));
		}
	}
}
