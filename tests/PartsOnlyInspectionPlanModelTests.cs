/*
 * Tests for PartsOnlyInspectionPlanModel against a server seeded by Seed. The model is expected to
 * read parts but not characteristics, to carry attribute 1001 only when attribute fetching is on,
 * and to keep only the root part's line when RootPart is set. It is also expected to pick up
 * server catalogs only on RefreshCatalogues and to refuse history and a connection without a URL.
 * Seed stores each part's own name as attribute 1001 and adds the characteristic Bore, so the
 * tests can show it is left out.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;
	using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

	public class PartsOnlyInspectionPlanModelTests
	{
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();
		/// <summary>
		/// The paths are built by appending elements with +, giving Engine/Gear/Pin plus a separate
		/// root part Body.
		/// </summary>
		private static readonly PathInformation Engine = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Engine"));
		private static readonly PathInformation Gear = Engine + new PathElement(InspectionPlanEntity.Part, "Gear");
		private static readonly PathInformation Pin = Gear + new PathElement(InspectionPlanEntity.Part, "Pin");
		private static readonly PathInformation Body = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Body"));
		/// <summary>
		/// Gear gets a known Uuid so that the Uuid indexer can be checked against it.
		/// </summary>
		private static readonly Guid GearUuid = Guid.NewGuid();

		// Server: Engine/Gear/Pin and Body (1001 set on each), characteristic Bore on Engine.
		private static DatabaseConnection Seed(string url)
		{
			var connection = new DatabaseConnection(url, "test");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				var rest = database.DataServiceRest;
				rest.UpdateConfiguration(new Configuration { PartAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition { Key = 1001, Type = AttributeType.AlphaNumeric } } }).Wait();
				// Attribute 1001 is declared AlphaNumeric in the configuration just above and
				// holds each part's own name, so Gear carries "Gear".
				rest.CreateParts(new[] { Engine, Gear, Pin, Body }.Select(p => new InspectionPlanPart { Uuid = p == Gear ? GearUuid : Guid.NewGuid(), Path = p, Attributes = new[] { new Attribute(1001, p.Name) } }).ToArray()).Wait();
				rest.CreateCharacteristics(new[] { new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = Engine + new PathElement(InspectionPlanEntity.Characteristic, "Bore") } }).Wait();
			}
			return connection;
		}

		private static string Names(IEnumerable<IInspectionPlanEntity> entities) => FilteringInspectionPlanModelTests.Names(entities);

		[Fact]
		public void Connect_ReadsThePartsOnly()
		{
			// The second argument turns attribute fetching on; the root part theory runs with it
			// both on and off.
			var model = new PartsOnlyInspectionPlanModel(Factory, true);
			model.Connect(Seed("mem://partsonly-all"));

			Assert.True(model.IsConnected);
			// Root parts come sorted (Body, Engine), then Gear, then Pin. Bore is missing because
			// characteristics are not read.
			Assert.Equal("Body,Engine,Gear,Pin", Names(model.EnumerateDescendants(PathInformation.Root, EnumerationMode.AllBreadthFirst, false)));
			Assert.Equal("Gear", Names(model.GetChildren(Engine, false)));
			// The async variant is expected to give the same children as GetChildren.
			Assert.Equal("Pin", Names(model.GetChildrenAsync(Gear, false).Result));
			Assert.Equal(InspectionPlanEntityChildrenState.HasNoChildren, model.HasChildren(Pin));
			Assert.Equal(Gear, model[GearUuid].Path);
			Assert.Equal("Gear", model[Gear].GetString(1001));
			Assert.Equal(Engine, model[Gear].Parent.Path);
			Assert.NotNull(model.RawDataModel);
		}

		[Theory]
		[InlineData(false, null)]
		[InlineData(true, "Pin")]
		public void Connect_WithRootPart_KeepsTheRootPartsLine(bool fetchAttributes, string attribute)
		{
			// The bool is appended as "True" or "False", so each theory row seeds its own server.
			var connection = Seed("mem://partsonly-root-" + fetchAttributes);
			// With Gear as the root part, the expected tree keeps its ancestor Engine and its
			// child Pin and drops the unrelated Body.
			connection.RootPart = Gear;
			var model = new PartsOnlyInspectionPlanModel(Factory, fetchAttributes);
			model.Connect(connection);

			Assert.Equal("Engine,Gear,Pin", Names(model.EnumerateDescendants(PathInformation.Root, EnumerationMode.AllBreadthFirst, false)));
			// Without attribute fetching the value of 1001 is null; with it, the value is Pin's
			// seeded name.
			Assert.Equal(attribute, model[Pin][1001]);
		}

		[Fact]
		public void RefreshCatalogues_ReadsTheServersCatalogues()
		{
			var connection = Seed("mem://partsonly-catalogues");
			var model = new PartsOnlyInspectionPlanModel(Factory);
			model.Connect(connection);
			// The catalog is added afterwards through a separate database, so it stays invisible
			// until the refresh below.
			Assert.Empty(model.Catalogs);
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				database.DataServiceRest.UpdateCatalogs(new[] { new Catalog { Uuid = Guid.NewGuid(), Name = "Machines" } }).Wait();
			}

			model.RefreshCatalogues().Wait();

			Assert.Equal("Machines", model.Catalogs.Single().Name);
		}

		[Fact]
		public void Refuses_FetchHistoryAndMissingUrl()
		{
			var model = new PartsOnlyInspectionPlanModel(Factory);

			Assert.Throws<NotImplementedException>(() => model.FetchHistory(new[] { Engine }));
			// A connection without a URL is refused with InvalidOperationException and leaves the
			// model disconnected.
			Assert.Throws<InvalidOperationException>(() => model.Connect(new DatabaseConnection(null, "test")));
			Assert.False(model.IsConnected);
		}
	}
}
