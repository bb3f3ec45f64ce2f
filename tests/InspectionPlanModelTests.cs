namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
	using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

	public class InspectionPlanModelTests
	{
		/// <summary>
		/// Shared by every test; it creates the database clients for both seeding and connecting.
		/// </summary>
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();
		/// <summary>
		/// The configuration's Rating attribute and the catalogue written by RatingCatalog share
		/// this uuid, which is what lets the model turn a rating value into catalogue text.
		/// </summary>
		private static readonly Guid CatalogUuid = new Guid("6c3a2f4e-0000-4000-8000-000000000001");
		/// <summary>
		/// PartNumber is the only part attribute. The next four are characteristic attributes, and
		/// RatingText is the attribute the catalogue entries carry.
		/// </summary>
		private const ushort PartNumber = 1001, CharNumber = 2001, Nominal = 2101, Checked = 2200, Rating = 2900, RatingText = 4000;

		/// <summary>The plan of most tests: "#" marks a characteristic.</summary>
		private static InspectionPlanBase[] Plan()
		{
			// Tests index into this array, so the order matters: 0 Engine, 1 Block, 2 Deck, 3
			// Bore, 4 Bore.X, 5 Axis. Bore has characteristic number 2 and Axis has 3, which
			// reverses their order when sorting by number.
			return new[]
			{
				Entity("Engine", new Attribute(PartNumber, "P-1")),
				Entity("Engine/Block"),
				Entity("Engine/Block/#Deck"),
				Entity("Engine/#Bore", new Attribute(CharNumber, "2"), new Attribute(Nominal, "10.5"), new Attribute(Checked, "2020-05-01T08:00:00Z"), new Attribute(Rating, "2")),
				Entity("Engine/#Bore/#Bore.X"),
				Entity("Engine/#Axis", new Attribute(CharNumber, "3")),
				Entity("Axle")
			};
		}

		private static PathInformation P(string text) => OfflineInspectionPlanModelTests.P(text);

		private static InspectionPlanBase Entity(string path, params Attribute[] attributes)
		{
			var p = P(path);
			// The type of the path's last element decides between part and characteristic. Each
			// call draws a new uuid, so two calls of Plan() give entities with different
			// identities.
			InspectionPlanBase entity = p.Type == InspectionPlanEntity.Part ? new InspectionPlanPart() : (InspectionPlanBase)new InspectionPlanCharacteristic();
			entity.Uuid = Guid.NewGuid();
			entity.Path = p;
			// The array is kept by reference, and tests later assign a new one to push updates to
			// the server.
			entity.Attributes = attributes;
			return entity;
		}

		private static DataServiceRestClient Rest(string url)
		{
			// Opens a separate client on an already seeded URL, so a test can change the server
			// without going through the model.
			return Factory.CreateQualityDatabase(new DatabaseConnection(url, "test"), EmptyLoginRequestHandler.Instance).DataServiceRest;
		}

		/// <summary>
		/// Only the versioning differs between calls. Rating is declared as a catalogue attribute
		/// tied to CatalogUuid rather than as a plain type.
		/// </summary>
		private static Configuration Config(VersioningType versioning)
		{
			return new Configuration
			{
				VersioningType = versioning,
				PartAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition { Key = PartNumber, Type = AttributeType.AlphaNumeric } },
				CharacteristicAttributes = new AbstractAttributeDefinition[]
				{
					new AttributeDefinition { Key = CharNumber, Type = AttributeType.AlphaNumeric },
					new AttributeDefinition { Key = Nominal, Type = AttributeType.Float },
					new AttributeDefinition { Key = Checked, Type = AttributeType.DateTime },
					new CatalogAttributeDefinition { Key = Rating, Catalog = CatalogUuid }
				}
			};
		}

		private static Catalog RatingCatalog(params string[] texts)
		{
			// Entry keys start at 1, so RatingCatalog("good", "bad") gives 1 = good and 2 = bad.
			// Bore's rating "2" therefore reads "bad".
			return new Catalog
			{
				Uuid = CatalogUuid,
				Name = "Rating",
				ValidAttributes = new[] { RatingText },
				CatalogEntries = texts.Select((t, i) => new CatalogEntry { Key = (short)(i + 1), Attributes = new[] { new Attribute(RatingText, t) } }).ToArray()
			};
		}

		/// <summary>Writes the configuration, the rating catalogue and <paramref name="plan"/> to the server of <paramref name="url"/>.</summary>
		private static DatabaseConnection Seed(string url, VersioningType versioning, params InspectionPlanBase[] plan)
		{
			// The connection is returned, so a caller can still change it before connecting, as
			// the RootPart test does.
			var connection = new DatabaseConnection(url, "test");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				// Each write is waited on before the next starts, so the configuration, the
				// catalogue, the parts and then the characteristics reach the server in that
				// order.
				database.DataServiceRest.UpdateConfiguration(Config(versioning)).Wait();
				database.DataServiceRest.UpdateCatalogs(new[] { RatingCatalog("good", "bad") }).Wait();
				// OfType splits the mixed plan into the part and characteristic batches that the
				// two create calls need.
				database.DataServiceRest.CreateParts(plan.OfType<InspectionPlanPart>().ToArray()).Wait();
				database.DataServiceRest.CreateCharacteristics(plan.OfType<InspectionPlanCharacteristic>().ToArray()).Wait();
			}
			// The database client has been disposed, but the connection object is still usable for
			// later connects.
			return connection;
		}

		private static InspectionPlanModel Connected(DatabaseConnection connection)
		{
			var model = new InspectionPlanModel(Factory);
			// Connecting loads only the root level; deeper levels are fetched on demand.
			model.Connect(connection, EmptyLoginRequestHandler.Instance);
			return model;
		}

		private static string Names(IEnumerable<IInspectionPlanEntity> entities) => OfflineInspectionPlanModelTests.Names(entities);

		[Fact]
		public void Browse_FetchesLevelByLevelAndFindsByPathAndUuid()
		{
			var plan = Plan();
			var connection = Seed("mem://ipm-browse", VersioningType.None, plan);
			var model = new InspectionPlanModel(Factory);
			var fetching = new List<PathInformation>();
			var fetched = new List<PathInformation>();
			// The handlers are attached before Connect so that the root fetch made during
			// connecting is recorded as well.
			model.ItemsFetching += (s, e) => fetching.AddRange(e.Paths);
			model.ItemsFetched += (s, e) => fetched.AddRange(e.Paths);
			model.Connect(connection, EmptyLoginRequestHandler.Instance);

			Assert.True(model.IsConnected);
			Assert.Equal("Axle,Engine", Names(model.RootItems));
			// Connect fetched only the root, one path.
			Assert.Equal(new[] { PathInformation.Root }, fetching);
			// Engine's children are unknown until its level is fetched.
			Assert.Equal(InspectionPlanEntityChildrenState.NotFetchedYet, model.HasChildren(P("Engine")));

			// Passing true fetches Engine's level on demand. The part Block comes first, then the
			// characteristics in name order.
			Assert.Equal("Block,Axis,Bore", Names(model.GetChildren(P("Engine"), true)));
			Assert.Equal(new[] { PathInformation.Root, P("Engine") }, fetching);
			// Every path announced as fetching has also been reported as fetched, in the same
			// order.
			Assert.Equal(fetching, fetched);
			Assert.Equal(InspectionPlanEntityChildrenState.HasChildren, model.HasChildren(P("Engine")));
			// Fetching is one level at a time, so Block below Engine is still not loaded.
			Assert.Equal(InspectionPlanEntityChildrenState.NotFetchedYet, model.HasChildren(P("Engine/Block")));
			Assert.Equal("Bore.X", Names(model.GetChildrenAsync(P("Engine/#Bore"), true).Result));
			// Axle has nothing below it; once fetched it changes from NotFetchedYet to
			// HasNoChildren.
			Assert.Empty(model.GetChildren(P("Axle"), true));
			Assert.Equal(InspectionPlanEntityChildrenState.HasNoChildren, model.HasChildren(P("Axle")));

			// a uuid the model has not loaded yet is asked of the server
			var deck = model[plan[2].Uuid];
			// Deck's path resolves even though Block's level was never fetched through the tree.
			Assert.Equal(P("Engine/Block/#Deck"), deck.Path);
			// The entity fetched by uuid is cached under its path too, so both lookups return the
			// same instance.
			Assert.Same(deck, model[P("Engine/Block/#Deck")]);
			// Unknown uuids and paths give null, not an exception.
			Assert.Null(model[Guid.NewGuid()]);
			Assert.Null(model[P("Engine/Missing")]);

			// Wheel is added on the server only; the model does not see it until Reconnect.
			Rest("mem://ipm-browse").CreateParts(new[] { (InspectionPlanPart)Entity("Wheel") }).Wait();
			// Reconnect reloads the root level from the server as it is now, keeping attributes
			// readable.
			model.Reconnect(EmptyLoginRequestHandler.Instance);
			Assert.Equal("Axle,Engine,Wheel", Names(model.RootItems));
			Assert.Equal("P-1", model[P("Engine")].GetString(PartNumber));

			// After Disconnect the connection is null and the loaded items are gone.
			model.Disconnect();
			Assert.False(model.IsConnected);
			Assert.Null(model.Connection);
			Assert.Empty(model.RootItems);
		}

		/// <summary>
		/// Depth-first lists siblings in reverse of the sorted order (Engine before Axle, Bore
		/// before Axis before Block), while breadth-first keeps the sorted order.
		/// OwnedCharacteristics of Engine includes Bore.X below Bore but not Deck below the part
		/// Block. For the characteristic Bore it is empty.
		/// </summary>
		[Theory]
		[InlineData(EnumerationMode.AllDepthFirst, "", "Engine,Bore,Bore.X,Axis,Block,Deck,Axle")]
		[InlineData(EnumerationMode.AllBreadthFirst, "", "Axle,Engine,Block,Axis,Bore,Deck,Bore.X")]
		[InlineData(EnumerationMode.Parts, "", "Engine,Block,Axle")]
		[InlineData(EnumerationMode.Characteristics, "", "Bore,Bore.X,Axis,Deck")]
		[InlineData(EnumerationMode.ChildParts, "Engine", "Block")]
		[InlineData(EnumerationMode.ChildCharacteristics, "Engine", "Axis,Bore")]
		[InlineData(EnumerationMode.OwnedCharacteristics, "Engine", "Bore,Bore.X,Axis")]
		[InlineData(EnumerationMode.OwnedCharacteristics, "Engine/#Bore", "")]
		public void EnumerateDescendants_YieldsTheEntitiesOfTheMode(EnumerationMode mode, string parent, string expected)
		{
			// Mode and parent length are added to the URL so that each data row seeds its own
			// store.
			var model = Connected(Seed("mem://ipm-enumerate-" + mode + parent.Length, VersioningType.None, Plan()));
			// With no arguments FetchAll loads the whole tree, so the enumeration does not depend
			// on lazy fetching.
			model.FetchAll();

			var parentPath = parent == "" ? PathInformation.Root : P(parent);
			Assert.Equal(expected, Names(model.EnumerateDescendants(parentPath, mode, true)));
			// With false the order is not checked, so both sides are sorted by name first. An
			// empty expected value splits to one empty name and joins back to "".
			Assert.Equal(string.Join(",", expected.Split(',').OrderBy(n => n)), Names(model.EnumerateDescendants(parentPath, mode, false).OrderBy(e => e.Path.Name)));
			// The fourth argument puts the parent itself first in the sequence, the root included.
			Assert.Equal(parentPath, model.EnumerateDescendants(parentPath, mode, false, true).First().Path);
		}

		[Fact]
		public void Connect_BelowARootPart_ReadsOnlyTheRootPartsLine()
		{
			var connection = Seed("mem://ipm-rootpart", VersioningType.None, Plan());
			// RootPart is set after seeding and before connecting. Only the line of parts leading
			// to Block is read, so Engine shows Block but not Axis or Bore.
			connection.RootPart = P("Engine/Block");
			var model = Connected(connection);

			Assert.Equal("Engine", Names(model.RootItems));
			Assert.Equal("Block", Names(model.GetChildren(P("Engine"), true)));
			Assert.Equal("Deck", Names(model.GetChildren(P("Engine/Block"), true)));
			// Below the root part everything is fetched as usual.
			Assert.Equal(InspectionPlanEntityChildrenState.HasChildren, model.HasChildren(P("Engine/Block")));
		}

		[Fact]
		public void Comparer_Changed_SortsTheChildrenAnewAndTellsSo()
		{
			var model = Connected(Seed("mem://ipm-comparer", VersioningType.None, Plan()));
			var changes = 0;
			model.ComparerChanged += (s, e) => changes++;
			Assert.Equal("Block,Axis,Bore", Names(model.GetChildren(P("Engine"), true)));

			// The second assignment uses an equal comparer from the same mode and raises no event,
			// so only the first counts.
			model.Comparer = InspectionPlanEntityComparer.Create(CompareMode.CharacteristicNumber);
			model.Comparer = InspectionPlanEntityComparer.Create(CompareMode.CharacteristicNumber);

			Assert.Equal(1, changes);
			// Sorted by characteristic number, Bore (2) now comes before Axis (3), while the part
			// Block stays first.
			Assert.Equal("Block,Bore,Axis", Names(model.GetChildren(P("Engine"), true)));
		}

		[Fact]
		public void Connect_WithoutUrl_Throws()
		{
			var model = new InspectionPlanModel(Factory);
			// An empty URL is refused, and the model stays disconnected.
			Assert.Throws<InvalidOperationException>(() => model.Connect(new DatabaseConnection(""), EmptyLoginRequestHandler.Instance));
			Assert.False(model.IsConnected);
		}

		[Fact]
		public void RefreshParts_ShowsWhatTheServerAddedChangedAndDeleted()
		{
			var plan = Plan();
			var model = Connected(Seed("mem://ipm-refresh", VersioningType.None, plan));
			model.FetchAll();
			// Nothing has changed on the server yet, so the refresh reports false.
			Assert.False(model.RefreshParts(false, P("Engine")));

			var rest = Rest("mem://ipm-refresh");
			// Three server-side changes: a new characteristic Cam, Axis renumbered to 9, and Bore
			// deleted.
			rest.CreateCharacteristics(new[] { (InspectionPlanCharacteristic)Entity("Engine/#Cam") }).Wait();
			plan[5].Attributes = new[] { new Attribute(CharNumber, "9") };
			rest.UpdateCharacteristics(new[] { (InspectionPlanCharacteristic)plan[5] }).Wait();
			rest.DeleteCharacteristics(new[] { plan[3].Uuid }).Wait();
			var axis = rest.GetCharacteristicByUuid(plan[5].Uuid).Result;
			// IsCurrent compares the server's version and timestamp for Axis with the model's
			// copy, which is stale until the refresh.
			Assert.False(model.IsCurrent(axis.Path, axis.Version, axis.Timestamp));

			// True because the refresh found changes below Engine.
			Assert.True(model.RefreshParts(false, P("Engine")));

			Assert.Equal("Block,Axis,Cam", Names(model.GetChildren(P("Engine"), true)));
			Assert.Equal("9", model[P("Engine/#Axis")].GetString(CharNumber));
			Assert.True(model.IsCurrent(axis.Path, axis.Version, axis.Timestamp));
			Assert.Null(model[plan[3].Uuid]);
			// Deleting Bore also removed its child Bore.X from the model.
			Assert.Null(model[plan[4].Uuid]);
		}

		[Fact]
		public void RefreshParts_OfAPartDeletedOnTheServer_RemovesIt()
		{
			var plan = Plan();
			var model = Connected(Seed("mem://ipm-refresh-deleted", VersioningType.None, plan));
			model.FetchAll();
			var fetched = new List<PathInformation>();
			model.ItemsFetched += (s, e) => fetched.AddRange(e.Paths);

			Rest("mem://ipm-refresh-deleted").DeleteParts(new[] { plan[1].Uuid }).Wait();
			// Refreshing a part that no longer exists removes it together with its characteristic
			// Deck. Only the parent Engine is fetched again.
			model.RefreshParts(P("Engine/Block"));

			Assert.Equal("Axis,Bore", Names(model.GetChildren(P("Engine"), true)));
			Assert.Null(model[plan[1].Uuid]);
			Assert.Null(model[plan[2].Uuid]);
			Assert.Equal(new[] { P("Engine") }, fetched);
		}

		[Fact]
		public void InvalidatePart_MakesRefreshPartsFetchItsChildrenAgain()
		{
			var plan = Plan();
			var model = Connected(Seed("mem://ipm-invalidate", VersioningType.None, plan));
			model.FetchAll();
			var fetching = new List<PathInformation>();
			model.ItemsFetching += (s, e) => fetching.AddRange(e.Paths);

			// A current part is not fetched at all, so no fetch event fires.
			Assert.False(model.RefreshParts(false, P("Engine")));
			Assert.Empty(fetching);
			// Invalidating Engine by uuid makes the next refresh fetch its level again and report
			// true.
			model.InvalidatePart(plan[0].Uuid);
			Assert.True(model.RefreshParts(false, P("Engine")));
			Assert.Equal(new[] { P("Engine") }, fetching);
			// With true, Axle is fetched without having been invalidated. The result is still
			// false because nothing differed.
			Assert.False(model.RefreshParts(true, P("Axle")));
			Assert.Equal(new[] { P("Engine"), P("Axle") }, fetching);
		}

		[Fact]
		public void FetchAll_FetchesTheGivenPathsDeepOrOneLevel()
		{
			var model = Connected(Seed("mem://ipm-fetchall", VersioningType.None, Entity("A"), Entity("A/B"), Entity("A/B/C"), Entity("A/B/C/#e")));
			// NeedFetch with deep = true also looks below the path. The root's own level was
			// fetched by Connect, but its descendants were not.
			Assert.True(model.NeedFetch(PathInformation.Root, true));
			Assert.False(model.NeedFetch(PathInformation.Root, false));

			// With no paths given and one level only, this fetches just the root, which is already
			// loaded, so A is still unfetched.
			model.FetchAll(null, false);
			Assert.True(model.NeedFetch(P("A"), false));

			model.FetchAll(null, false, P("A"));
			Assert.False(model.NeedFetch(P("A"), false));
			Assert.True(model.NeedFetch(P("A/B"), false));

			model.FetchAll(null, true, P("A/B/C/#e")); // a characteristic not loaded yet: its part is fetched
			// The part C of the characteristic was fetched deep, but B was never fetched on its
			// own.
			Assert.False(model.NeedFetch(P("A/B/C"), true));
			Assert.True(model.NeedFetch(P("A/B"), false));

			model.FetchAll();
			Assert.False(model.NeedFetch(PathInformation.Root, true));
			Assert.Equal("e", Names(model.GetChildren(P("A/B/C"), true)));
		}

		[Fact]
		public void FetchAll_Cancelled_Stops()
		{
			var model = Connected(Seed("mem://ipm-fetchall-cancel", VersioningType.None, Plan()));
			var cancel = new CancelEventArgs();
			// The handler cancels once Engine's level has arrived. FetchAll stops there, leaving
			// Block unfetched.
			model.ItemsFetched += (s, e) => cancel.Cancel |= e.Paths.Contains(P("Engine"));

			model.FetchAll(cancel);

			Assert.False(model.NeedFetch(P("Engine"), false));
			Assert.True(model.NeedFetch(P("Engine/Block"), false));
		}

		[Fact]
		public void ClearItems_DropsTheChildrenOfAllButTheKeptPaths()
		{
			var model = Connected(Seed("mem://ipm-clear", VersioningType.None, Plan()));
			model.FetchAll();
			var changed = new List<PathInformation>();
			model.ItemsChanged += (s, e) => changed.AddRange(e.Paths);

			// Only Block is kept. ItemsChanged names just Bore, the one path whose loaded children
			// were dropped here.
			model.ClearItems(new HashSet<PathInformation> { P("Engine/Block") });

			Assert.Equal(new[] { P("Engine/#Bore") }, changed);
			// Deck survives below the kept Block, and Bore.X is gone from the tree.
			Assert.Equal("Block,Axis,Bore,Deck", Names(model.EnumerateDescendants(P("Engine"), EnumerationMode.AllBreadthFirst, true)));
			Assert.True(model.NeedFetch(P("Engine/#Bore"), false));
			// Bore now needs fetching, and asking for its children with true loads Bore.X again.
			Assert.Equal("Bore.X", Names(model.GetChildren(P("Engine/#Bore"), true)));
		}

		[Fact]
		public void History_ShowsTheOlderVersionsOfAnEntityWrittenWithVersioningOn()
		{
			var plan = Plan();
			var bore = (InspectionPlanCharacteristic)plan[3];
			var connection = Seed("mem://ipm-history", VersioningType.Server, plan);
			var rest = Rest("mem://ipm-history");
			var dates = new List<DateTime>();
			// Sleeping on both sides of DateTime.Now puts each date strictly between two versions.
			// dates[0] lies before "2a" and dates[1] lies between "2a" and "2b".
			foreach (var number in new[] { "2a", "2b" })
			{
				Thread.Sleep(20);
				dates.Add(DateTime.Now);
				Thread.Sleep(20);
				bore.Attributes = new[] { new Attribute(CharNumber, number), new Attribute(Nominal, "11") };
				// With server versioning, each update keeps the version it replaces.
				rest.UpdateCharacteristics(new[] { bore }, true).Wait();
			}

			// UseHistory is set before Connect so the older versions load with the items.
			var model = new InspectionPlanModel(Factory) { UseHistory = true };
			model.Connect(connection, EmptyLoginRequestHandler.Instance);
			var item = (InspectionPlanModelItem)model[bore.Path];

			// Two older versions, 0 (the seed) and 1 ("2a"); the current value "2b" is not among
			// them.
			Assert.Equal(new uint[] { 0, 1 }, item.History.Select(h => h.Version));
			Assert.Equal("2b", item.GetString(CharNumber));
			Assert.Equal("2", item.GetString(CharNumber, dates[0]));
			// Nominal was 10.5 at dates[0], even though both updates set it to 11.
			Assert.Equal(10.5, item[Nominal, dates[0]]);
			Assert.Equal("2a", model[bore.Path, dates[1]].GetString(CharNumber));
			// A time after the last change gives the current item itself.
			Assert.Same(item, model[bore.Path, DateTime.Now]);
			// A time before the first version has no item, so the result is null.
			Assert.Null(item[new DateTime(2000, 1, 1)]);

			var late = Connected(connection);
			// Without UseHistory no history is loaded, and lookups by date fall back to the
			// current "2b".
			Assert.Empty(late[bore.Path].History);
			Assert.Equal("2b", late[bore.Path, dates[0]].GetString(CharNumber));
			late.UseHistory = true;
			// Switching UseHistory on later still needs an explicit FetchHistory. Engine was never
			// updated, so it has no older versions.
			late.FetchHistory(new[] { bore.Path, P("Engine") });
			Assert.Equal("2", late[bore.Path, dates[0]].GetString(CharNumber));
			Assert.Empty(late[P("Engine")].History);
		}

		[Fact]
		public void Catalogues_ResolveAttributesAndRefreshTellsOnlyOfChanges()
		{
			var model = Connected(Seed("mem://ipm-catalogues", VersioningType.None, Plan()));
			var bore = model[P("Engine/#Bore")];

			// The stored rating "2" is the key of the catalogue's second entry, "bad".
			Assert.Equal((short)2, bore.GetCatalogueEntry(Rating).Key);
			Assert.Equal("bad", bore.GetString(Rating));
			Assert.Equal(10.5, bore.GetNumber(Nominal));
			// The date is stored in UTC, and GetDate returns it in local time.
			Assert.Equal(new DateTime(2020, 5, 1, 8, 0, 0, DateTimeKind.Utc).ToLocalTime(), bore.GetDate(Checked));
			// A key that the entity has no value for gives null.
			Assert.Null(bore.GetNumber(CharNumber + 1));
			// The in-memory service's edition text includes its URL.
			Assert.Contains("mem://ipm-catalogues", model.ServiceInformation.Edition);
			Assert.Equal(2, model.Catalogs[CatalogUuid].CatalogEntries.Length);

			var catalogsChanged = 0;
			model.CatalogsChanged += (s, e) => catalogsChanged++;
			model.RefreshCatalogues().Wait();
			// Refreshing unchanged catalogues raises no event.
			Assert.Equal(0, catalogsChanged);
			Rest("mem://ipm-catalogues").UpdateCatalogs(new[] { RatingCatalog("good", "bad", "ugly") }).Wait();
			model.RefreshCatalogues().Wait();
			Assert.Equal(1, catalogsChanged);
			// The new third entry (key 3) is visible after the refresh.
			Assert.Equal("ugly", model.Catalogs[CatalogUuid][3].GetAttributeValue(RatingText));

			Assert.False(model.HasConfigurationChanged());
			Rest("mem://ipm-catalogues").UpdateConfiguration(Config(VersioningType.Server)).Wait();
			// HasConfigurationChanged compares the model's configuration with the server's, and
			// the versioning change makes them differ.
			Assert.True(model.HasConfigurationChanged());
		}

		private static MemoryStream Save(InspectionPlanModel model)
		{
			var stream = new MemoryStream();
			// The writer is disposed before the stream is rewound; the stream stays open for Load
			// to read.
			using (var writer = Serializer.CreateXmlStreamSerializer(stream))
				model.Serialize(writer);
			stream.Position = 0;
			return stream;
		}

		private static InspectionPlanModel Load(Stream stream)
		{
			var model = new InspectionPlanModel(Factory);
			// The model was saved without settings, so none come back.
			model.Deserialize(Deserializer.CreateXmlStreamDeserializer(stream), out var settings);
			Assert.Null(settings);
			return model;
		}

		/// <summary>
		/// One text per entity in breadth-first order, holding path, uuid, the characteristic or
		/// part number (each entity has at most one) and the history count. Two equal trees thus
		/// agree on structure, identity, numbers and history.
		/// </summary>
		private static string Tree(InspectionPlanModel model)
		{
			return string.Join(";", model.EnumerateDescendants(PathInformation.Root, EnumerationMode.AllBreadthFirst, true)
				.Select(e => $"{e.Path}={e.Uuid}:{e.GetString(CharNumber)}{e.GetString(PartNumber)}:{e.History.Count()}"));
		}

		[Fact]
		public void Serialize_LoadsBackAsTheSameModel()
		{
			var plan = Plan();
			var bore = (InspectionPlanCharacteristic)plan[3];
			var connection = Seed("mem://ipm-save", VersioningType.Server, plan);
			// One versioned update gives Bore one history entry. Its rating is 1 ("good") now and
			// was 2 ("bad") before.
			bore.Attributes = new[] { new Attribute(CharNumber, "2a"), new Attribute(Rating, "1") };
			Rest("mem://ipm-save").UpdateCharacteristics(new[] { bore }, true).Wait();
			var model = new InspectionPlanModel(Factory) { UseHistory = true };
			model.Connect(connection, EmptyLoginRequestHandler.Instance);
			// Only Engine is fetched deep; Axle stays unfetched, and the last assert checks that
			// this survives the round trip.
			model.FetchAll(null, true, P("Engine"));

			var loaded = Load(Save(model));

			// The loaded model keeps the connection data but is not connected.
			Assert.False(loaded.IsConnected);
			Assert.True(loaded.UseHistory);
			Assert.Equal("mem://ipm-save", loaded.Connection.DatabaseUrl);
			Assert.Equal(Tree(model), Tree(loaded));
			// ":2a:1" means characteristic number 2a, no part number, and one history entry.
			Assert.Contains("Bore=" + bore.Uuid + ":2a:1", Tree(loaded));
			Assert.Equal("good", loaded[bore.Uuid].GetString(Rating));
			Assert.Equal("bad", loaded[bore.Uuid].History.Single().GetString(Rating));
			Assert.Equal(10.5, loaded[bore.Uuid].History.Single().GetNumber(Nominal));
			Assert.True(global::DataService.Rest.ConfigurationComparer.Default.Equals(model.Configuration, loaded.Configuration));
			Assert.True(global::DataService.Rest.CatalogCollectionComparer.Default.Equals(model.Catalogs, loaded.Catalogs));
			Assert.Equal(model.ServiceInformation.Edition, loaded.ServiceInformation.Edition);
			Assert.False(loaded.NeedFetch(P("Engine"), true));
			Assert.True(loaded.NeedFetch(P("Axle"), false));
		}

		[Fact]
		public void Deserialize_OfAnAttributeIndexPastTheTable_LeavesTheValueOut()
		{
			var model = Connected(Seed("mem://ipm-save-damaged", VersioningType.None, Plan()));
			// Engine's level is fetched so that the saved structure contains its items.
			model.GetChildren(P("Engine"), false);
			var document = new System.Xml.XmlDocument();
			document.Load(Save(model));
			// Attribute values are saved as one base64, binary-formatted object array, and the
			// structure refers to them by index.
			var table = Convert.FromBase64String(document.SelectSingleNode("//Attributes/SerializedRawData").InnerText);
			var tableLength = ((object[])new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(new MemoryStream(table))).Length;
			var data = document.SelectSingleNode("//InspectionPlanStructure/SerializedRawData");
			var structure = new System.Xml.XmlDocument();
			structure.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(data.InnerText)));
			// Engine's attribute index is set to the table length, one past the last valid index.
			structure.SelectSingleNode("//Item[Name='Engine']/Attributes").InnerText = tableLength.ToString();
			data.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(structure.OuterXml));
			var stream = new MemoryStream();
			document.Save(stream);
			stream.Position = 0;

			var loaded = Load(stream);

			// The out-of-range value is left out, so GetString gives "", while other items still
			// load their values.
			Assert.Equal("", loaded[P("Engine")].GetString(PartNumber));
			Assert.Equal("3", loaded[P("Engine/#Axis")].GetString(CharNumber));
		}

		[Fact]
		public void Deserialize_OfAnAttributeTableWithAForeignType_LeavesTheTableOut()
		{
			var model = Connected(Seed("mem://ipm-save-foreign", VersioningType.None, Plan()));
			var document = new System.Xml.XmlDocument();
			document.Load(Save(model));
			var data = document.SelectSingleNode("//Attributes/SerializedRawData");
			var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			var table = (object[])formatter.Deserialize(new MemoryStream(Convert.FromBase64String(data.InnerText)));
			// The "P-1" entry is replaced with a Version object, which the loader does not take.
			table[Array.IndexOf(table, "P-1")] = new Version(1, 2);
			var tampered = new MemoryStream();
			formatter.Serialize(tampered, table);
			data.InnerText = Convert.ToBase64String(tampered.ToArray());
			var stream = new MemoryStream();
			document.Save(stream);
			stream.Position = 0;

			var loaded = Load(stream);

			// The whole table is left out, so Engine's part number reads "".
			Assert.Equal("", loaded[P("Engine")].GetString(PartNumber));
		}

		[Fact]
		public void Cache_ReadsWaitWhileAnotherThreadHoldsTheLock()
		{
			var cache = new InspectionPlanModelCache<InspectionPlanModelItem>();
			// Each of the five reads goes through the cache's lock.
			var reads = new Func<object>[] { () => cache[Guid.Empty], () => cache[P("Engine")], () => cache.TryGetValue(Guid.Empty, out _), () => cache.TryGetValue(P("Engine"), out _), () => cache.IsNonExistingUuid(Guid.Empty) };
			System.Threading.Tasks.Task<object>[] tasks;
			lock (cache.Lock)
			{
				tasks = reads.Select(System.Threading.Tasks.Task.Run).ToArray();
				// While the test holds the lock, none of the reads finishes within 300 ms.
				Assert.Equal(-1, System.Threading.Tasks.Task.WaitAny(tasks, 300));
			}

			// Once the lock is released, every read completes.
			Assert.True(System.Threading.Tasks.Task.WaitAll(tasks, 5000));
		}

		[Fact]
		public void ModelItem_DrawingTarget_FollowsAChangeOfItsCoordinates()
		{
			// The item belongs to a model that is not connected, and its values are set directly
			// through the indexer.
			var item = new InspectionPlanModelItem(new InspectionPlanModel(Factory), P("Engine/#Bore")) { [2812] = 1.0, [2813] = 2.0 };
			// GetDrawingTarget takes X from key 2812 and Y from key 2813.
			Assert.Equal(new System.Windows.Point(1, 2), item.GetDrawingTarget());

			// Changing a key afterwards moves the target, so the point is not kept from the first
			// call.
			item[2812] = 5.0;

			Assert.Equal(new System.Windows.Point(5, 2), item.GetDrawingTarget());
		}

		[Fact]
		public void Initialize_WithPartlyMissingParents_AddsThemWhereTheyBelong()
		{
			// Engine/Block, Engine/Block/Sub and Axle are missing from the list and must be
			// created.
			var plan = new[] { Entity("Engine", new Attribute(PartNumber, "P-1")), Entity("Engine/Block/Sub/#Deck"), Entity("Axle/#Pin") };
			var model = new InspectionPlanModel(Factory);

			// A null connection initialises the model offline.
			model.Initialize(null, Config(VersioningType.None), new CatalogCollection(new[] { RatingCatalog("good") }), plan);

			Assert.False(model.IsConnected);
			// Part paths print with a trailing slash. Breadth-first order puts Pin on the second
			// level, with the created parts on the levels below it.
			Assert.Equal("/Axle/,/Engine/,/Axle/Pin,/Engine/Block/,/Engine/Block/Sub/,/Engine/Block/Sub/Deck",
				string.Join(",", model.EnumerateDescendants(PathInformation.Root, EnumerationMode.AllBreadthFirst, true).Select(e => e.Path)));
			Assert.Equal(plan[1].Uuid, model[P("Engine/Block/Sub/#Deck")].Uuid);
			// Created parents get a new, non-empty uuid.
			Assert.NotEqual(Guid.Empty, model[P("Engine/Block")].Uuid);
			Assert.Equal("P-1", model[plan[0].Uuid].GetString(PartNumber));
			// An initialised model counts as fully fetched.
			Assert.False(model.NeedFetch(PathInformation.Root, true));
		}

		[Fact]
		public void Initialize_WithAConnection_IsConnectedAndRefreshesFromTheServer()
		{
			var plan = Plan();
			var connection = Seed("mem://ipm-initialize", VersioningType.None, plan);
			var model = new InspectionPlanModel(Factory);

			// Only Bore is given. The model connects, but Engine shows only Bore until it is
			// refreshed.
			model.Initialize(connection, Config(VersioningType.None), new CatalogCollection(), new[] { plan[3] }, EmptyLoginRequestHandler.Instance);

			Assert.True(model.IsConnected);
			Assert.NotNull(model.RawDataModel);
			Assert.Contains("mem://ipm-initialize", model.ServiceInformation.Edition);
			Assert.Equal("Bore", Names(model.GetChildren(P("Engine"), true)));
			// The refresh loads Engine's server children and reports true.
			Assert.True(model.RefreshParts(P("Engine")));
			Assert.Equal("Block,Axis,Bore", Names(model.GetChildren(P("Engine"), true)));
			// Engine now carries the server's uuid, not the one generated for the missing parent.
			Assert.Equal(plan[0].Uuid, model[P("Engine")].Uuid);
		}
	}
}
