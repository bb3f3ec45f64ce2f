/*
 * Tests for OfflineInspectionPlanModel, an inspection plan held in memory and filled from entities
 * instead of from a server. The helpers turn short specs such as "A/#b" into paths and entities,
 * so each test can build its tree with Offline(...). The tests cover a snapshot of a connected
 * model and its XML round trip, placeholder parents on add, and rename, move and remove with their
 * ItemsChanged paths. They also cover attribute filtering, enumeration order per mode, the refusal
 * of history and the sorting of children.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

	public class OfflineInspectionPlanModelTests
	{
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();

		// "Engine/#Bore": a segment starting with '#' is a characteristic, the others are parts.
		internal static PathInformation P(string spec)
		{
			// RemoveEmptyEntries keeps s[0] valid and turns "" into the root path. For example,
			// "Engine/#Bore" splits into ["Engine", "#Bore"], which gives Part Engine followed by
			// Characteristic Bore with the '#' removed.
			return new PathInformation(spec.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => s[0] == '#' ? new PathElement(InspectionPlanEntity.Characteristic, s.Substring(1)) : new PathElement(InspectionPlanEntity.Part, s)));
		}

		private static SimpleInspectionPlanEntity E(string spec)
		{
			var path = P(spec);
			// The entity kind comes from the path itself, so a spec ending in a '#' segment yields
			// a characteristic.
			return new SimpleInspectionPlanEntity(path, path.Type);
		}

		internal static string Names(IEnumerable<IInspectionPlanEntity> entities)
		{
			// The names are joined with a bare comma and no spaces, and an empty sequence gives
			// "", which is what the OwnedCharacteristics row for "A/#a" expects.
			return string.Join(",", entities.Select(e => e.Path.Name));
		}

		private static OfflineInspectionPlanModel Offline(params string[] specs)
		{
			var model = new OfflineInspectionPlanModel(Factory);
			model.AddRange(specs.Select(E).ToList());
			return model;
		}

		[Fact]
		public void Snapshot_OfConnectedModel_SavesAndLoadsBack()
		{
			var connection = new DatabaseConnection("mem://offline-snapshot", "test");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				var rest = database.DataServiceRest;
				// Key 2101 must be configured as Float, so that the stored text "1.5" can come
				// back through GetNumber as 1.5, both after the snapshot and after the XML reload.
				rest.UpdateConfiguration(new Configuration { CharacteristicAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition { Key = 2101, Type = AttributeType.Float } } }).Wait();
				rest.CreateParts(new[] { new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = P("Engine") }, new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = P("Engine/Head") } }).Wait();
				rest.CreateCharacteristics(new[]
				{
					new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = P("Engine/#Bore"), Attributes = new[] { new Api.DataService.Rest.Attribute(2101, "1.5") } },
					new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = P("Engine/#Axis") },
					new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = P("Engine/Head/#Valve") }
				}).Wait();
			}
			var online = new InspectionPlanModel(Factory);
			online.Connect(connection, EmptyLoginRequestHandler.Instance);
			// The whole tree is fetched before the snapshot, and the reloaded model is expected to
			// contain Valve, which sits two levels below the root.
			online.FetchAll();

			var offline = new OfflineInspectionPlanModel(Factory);
			offline.CreateSnapshotFrom(online);
			// Engine's children list the part Head first and then the characteristics in name
			// order, with Axis before Bore even though Bore was created first.
			Assert.Equal("Head,Axis,Bore", Names(offline.GetChildren(P("Engine"), true)));
			Assert.Equal(1.5, offline[P("Engine/#Bore")].GetNumber(2101));

			// The using block disposes the writer before stream.ToArray() copies the bytes, and a
			// fresh model reads those bytes from a new stream.
			var stream = new MemoryStream();
			using (var writer = Serializer.CreateXmlStreamSerializer(stream))
				offline.Serialize(writer);
			var loaded = new OfflineInspectionPlanModel(Factory);
			loaded.Deserialize(Deserializer.CreateXmlStreamDeserializer(new MemoryStream(stream.ToArray())));

			// Breadth first from Root gives Engine, then Engine's children (Head, Axis, Bore),
			// then Head's child Valve.
			Assert.Equal("Engine,Head,Axis,Bore,Valve", Names(loaded.EnumerateDescendants(PathInformation.Root, EnumerationMode.AllBreadthFirst, true)));
			Assert.Equal(1.5, loaded[P("Engine/#Bore")].GetNumber(2101));
			// The Uuid is expected to survive serialization, not to be regenerated on load.
			Assert.Equal(offline[P("Engine/#Bore")].Uuid, loaded[P("Engine/#Bore")].Uuid);
		}

		[Fact]
		public void AddRange_CreatesPlaceholderParentsBelowExistingOnesAndRaisesItemsChanged()
		{
			var model = Offline("A");
			var changed = new List<PathInformation>();
			model.ItemsChanged += (s, e) => changed.AddRange(e.Paths);

			// A/B and A/B/C do not exist yet, so the model is expected to create them as Part
			// placeholders below the existing A.
			model.AddRange(new[] { E("A/B/C/#x"), E("A/B/#y") });
			// This path has no existing ancestor, so z is expected not to be added and Lost/Far
			// stays absent.
			model.Add(E("Lost/Far/#z"));

			Assert.Equal(InspectionPlanEntity.Part, model[P("A/B")].Type);
			Assert.Equal(InspectionPlanEntity.Part, model[P("A/B/C")].Type);
			Assert.NotNull(model[P("A/B/C/#x")]);
			Assert.Null(model[P("Lost/Far")]);
			// The batch reports A once for both entities, which is the existing ancestor where the
			// new branch starts. The lone Add reports Lost/Far, the direct parent of z, even
			// though nothing was created there.
			Assert.Equal(new[] { P("A"), P("Lost/Far") }, changed);
		}

		[Fact]
		public void RenameMoveRemoveClear_ChangeTheTreeAndRaiseItemsChanged()
		{
			var model = Offline("A", "B", "A/#Bore", "A/#Bore/#Bore.X", "A/#Bore/#Other", "A/#Bore/#Bore.X/#Deep");
			var changed = new List<PathInformation>();
			model.ItemsChanged += (s, e) => changed.AddRange(e.Paths);

			// The renamed characteristic's children whose names start with the old name take the
			// new prefix (Bore.X becomes Hole.X), while Other keeps its name. Deeper paths such as
			// #Deep are re-rooted along with them.
			model.Rename(P("A/#Bore"), "Hole");
			Assert.Equal("Hole.X,Other", Names(model.GetChildren(P("A/#Hole"), true)));
			Assert.NotNull(model[P("A/#Hole/#Hole.X/#Deep")]);
			Assert.Null(model[P("A/#Bore")]);

			// The whole subtree moves with A/#Hole, including #Deep three levels down.
			model.Move(P("A/#Hole"), P("B"));
			Assert.Empty(model.GetChildren(P("A"), true));
			Assert.NotNull(model[P("B/#Hole/#Hole.X/#Deep")]);
			// A move to a missing parent throws, and, like the duplicate rename below, adds no
			// path to changed.
			Assert.Throws<InvalidOperationException>(() => model.Move(P("B/#Hole"), P("Nowhere")));
			// The rename is refused because a sibling named B already exists.
			Assert.Throws<InvalidOperationException>(() => model.Rename(P("A"), "B"));

			model.Remove(P("B/#Hole"));
			Assert.Null(model[P("B/#Hole/#Hole.X")]);
			Assert.Equal(InspectionPlanEntityChildrenState.HasNoChildren, model.HasChildren(P("B")));
			// The expected paths come from three steps: the rename reports A, the move reports
			// both A and B, and the remove reports B.
			Assert.Equal(new[] { P("A"), P("A"), P("B"), P("B") }, changed);

			model.Clear();
			Assert.Null(model[P("A")]);
		}

		[Fact]
		public void UpdateAttributes_TakesOverTheConfiguredAttributesOnly()
		{
			var model = Offline("A", "A/#c");
			// The index initializer stores two values, 2101 (configured as a characteristic
			// attribute in the snapshot test) and 9999.
			var updated = new SimpleInspectionPlanEntity(P("A/#c"), InspectionPlanEntity.Characteristic) { [2101] = 4.0, [9999] = "x" };
			// Missing/#c matches no entity in the model, and the test expects it to be passed over
			// without an exception.
			model.UpdateAttributes(new IInspectionPlanEntity[] { updated, E("Missing/#c") });

			Assert.Equal(4.0, model[P("A/#c")].GetNumber(2101));
			// Only 2101 is taken over; 9999 is not stored on the model's entity at all.
			Assert.False(((SimpleInspectionPlanEntity)model[P("A/#c")]).EntityValueExists(9999));
		}

		[Theory]
		[InlineData(EnumerationMode.AllBreadthFirst, "", "A,B,A1,a,b,a.1")]
		[InlineData(EnumerationMode.AllDepthFirst, "", "B,A,b,a,a.1,A1")]
		[InlineData(EnumerationMode.Parts, "", "B,A,A1")]
		[InlineData(EnumerationMode.ChildParts, "A", "A1")]
		[InlineData(EnumerationMode.ChildCharacteristics, "A", "a,b")]
		[InlineData(EnumerationMode.Characteristics, "", "b,a,a.1")]
		[InlineData(EnumerationMode.OwnedCharacteristics, "A", "b,a,a.1")]
		[InlineData(EnumerationMode.OwnedCharacteristics, "A/#a", "")]
		public void EnumerateDescendants_FollowsTheMode(EnumerationMode mode, string parent, string expected)
		{
			// The "" spec adds a root entity. Below it sit parts A and B, part A1 under A,
			// characteristics b and a under A, and a.1 under a.
			var model = Offline("", "A", "B", "A/A1", "A/#b", "A/#a", "A/#a/#a.1");

			// Breadth first visits level by level (A, B; then A1, a, b; then a.1), with parts
			// before characteristics within a parent. Depth first yields B before A, and within A
			// it yields b, then a with its a.1, then A1. OwnedCharacteristics of A includes the
			// nested a.1, but of A/#a it yields nothing.
			Assert.Equal(expected, Names(model.EnumerateDescendants(P(parent), mode, true)));
		}

		[Fact]
		public void History_IsRefused()
		{
			var model = Offline("A");
			// Turning history on is refused with InvalidOperationException, while FetchHistory
			// throws NotImplementedException.
			Assert.Throws<InvalidOperationException>(() => model.UseHistory = true);
			Assert.Throws<NotImplementedException>(() => model.FetchHistory(new[] { P("A") }));
		}

		[Fact]
		public void GetChildren_OfSeveralCachedParents_AreSortedByTheComparer()
		{
			var model = Offline("A", "B", "A/#c3", "B/#z", "A/#c10", "B/#y", "A/#c2", "A/#c1", "B/#x");

			// The specs interleave the children of A and B, yet each parent's list is sorted on
			// its own. The order c1, c2, c3, c10 compares the numbers by value, where a plain
			// ordinal sort would put c10 right after c1.
			Assert.Equal("c1,c2,c3,c10", Names(model.GetChildren(P("A"), true)));
			Assert.Equal("x,y,z", Names(model.GetChildren(P("B"), true)));
		}
	}
}
