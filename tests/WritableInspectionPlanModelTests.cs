/*
 * Checks WritableInspectionPlanModel against a server: Writable sets up a server configuration and
 * five entities, each test edits through the model, and Server connects a second model that
 * fetches everything, so the checks see what was really written. Tree lists every path
 * breadth-first, and parts end in "/". Attribute 2101 is set locally by SetAttributeValue and
 * stays pending until it is committed or reverted. Add, Rename, Move and Delete are awaited and
 * reach the server on their own.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;

	public class WritableInspectionPlanModelTests
	{
		/// <summary>
		/// One factory is shared by every test.
		/// </summary>
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();

		private static PathInformation P(string spec) => OfflineInspectionPlanModelTests.P(spec);

		private static SimpleInspectionPlanEntity E(string spec, double? nominal = null)
		{
			var entity = new SimpleInspectionPlanEntity(P(spec), P(spec).Type);
			if (nominal.HasValue)
			{
				// Set only when a nominal is given, so Engine/#Axis starts with no 2101 value.
				entity[2101] = nominal.Value;
			}
			return entity;
		}

		// A server with Engine (part), Engine/Head (part), Engine/#Bore (nominal 1), Engine/#Axis and Engine/Head/#Valve.
		private static async Task<WritableInspectionPlanModel> Writable(string url, VersioningType versioning = VersioningType.Off)
		{
			var connection = new DatabaseConnection(url, "test");
			var model = new WritableInspectionPlanModel(Factory);
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				// Defines the attributes the tests write: 2101 as a float on characteristics, and
				// 1506 to 1509 as text on parts, which the versioning test reads back.
				await database.DataServiceRest.UpdateConfiguration(new Configuration
				{
					VersioningType = versioning,
					PartAttributes = new[] { 1506, 1507, 1508, 1509 }.Select(k => (AbstractAttributeDefinition)new AttributeDefinition { Key = (ushort)k, Type = AttributeType.AlphaNumeric }).ToArray(),
					CharacteristicAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition { Key = 2101, Type = AttributeType.Float } }
				});
			}
			model.Connect(connection, EmptyLoginRequestHandler.Instance);
			// Parents are listed before their children.
			await model.AddRange(new[] { E("Engine"), E("Engine/Head"), E("Engine/#Bore", 1), E("Engine/#Axis"), E("Engine/Head/#Valve") });
			return model;
		}

		// What a second model connected to the same server sees.
		private static InspectionPlanModel Server(WritableInspectionPlanModel model)
		{
			var second = new InspectionPlanModel(Factory);
			second.Connect(model.Connection, EmptyLoginRequestHandler.Instance);
			// Everything is fetched, so Tree shows the server's state rather than the first
			// model's cache.
			second.FetchAll();
			return second;
		}

		private static string Tree(IAbstractInspectionPlanModel model)
		{
			// Breadth-first order puts shallower paths first, e.g.
			// "/Engine/,/Engine/Head/,/Engine/Bore".
			return string.Join(",", model.EnumerateDescendants(PathInformation.Root, EnumerationMode.AllBreadthFirst, true).Select(e => e.Path.ToString()));
		}

		[Fact]
		public async Task Writes_AreSeenByASecondModel()
		{
			var model = await Writable("mem://writable-writes");

			await model.Add(E("Engine/#Hole", 2));
			model.SetAttributeValue(model[P("Engine/#Bore")], 2101, 3.0);
			model.CommitChanges(new VersionInfo("edit"));
			// Renaming changes the path to Engine/#Slot, which the move below uses.
			await model.Rename(P("Engine/#Hole"), "Slot");
			await model.Move(P("Engine/#Slot"), P("Engine/Head"));
			await model.Delete(P("Engine/#Axis"));

			var second = Server(model);
			// Axis is gone and Slot sits under Head.
			Assert.Equal("/Engine/,/Engine/Head/,/Engine/Bore,/Engine/Head/Slot,/Engine/Head/Valve", Tree(second));
			Assert.Equal(3.0, second[P("Engine/#Bore")].GetNumber(2101));
			// The nominal set at Add survives the rename and the move.
			Assert.Equal(2.0, second[P("Engine/Head/#Slot")].GetNumber(2101));
			Assert.Equal(Tree(second), Tree(model));
			// Nothing is left pending after the commit.
			Assert.Empty(model.GetChangedAttributeKeys());
		}

		[Fact]
		public async Task CommitChanges_OfOnePath_KeepsThePendingEditsOfOthers()
		{
			var model = await Writable("mem://writable-commit-one");
			model.SetAttributeValue(model[P("Engine/#Bore")], 2101, 5.0);
			model.SetAttributeValue(model[P("Engine/#Axis")], 2101, 6.0);
			model.SetAttributeValue(model[P("Engine/Head/#Valve")], 2101, 7.0);

			// Commits only Bore; the asynchronous call then commits only Axis, so Valve stays
			// pending.
			model.CommitChanges(null, false, P("Engine/#Bore"));
			await model.CommitChangesAsync(P("Engine/#Axis"), null);

			var second = Server(model);
			Assert.Equal(5.0, second[P("Engine/#Bore")].GetNumber(2101));
			Assert.Equal(6.0, second[P("Engine/#Axis")].GetNumber(2101));
			Assert.Null(second[P("Engine/Head/#Valve")].GetNumber(2101));
			Assert.True(model.IsChanged(P("Engine/Head/#Valve"), 2101));
			Assert.False(model.IsChanged(P("Engine/#Bore"), 2101));
			// The uncommitted value is still visible locally, though the server has none.
			Assert.Equal(7.0, model[P("Engine/Head/#Valve")].GetNumber(2101));
		}

		[Fact]
		public async Task RevertChanges_DropsTheEditsOfOnePathOrAll()
		{
			var model = await Writable("mem://writable-revert");
			model.SetAttributeValue(model[P("Engine/#Bore")], 2101, 5.0);
			model.SetAttributeValue(model[P("Engine/#Axis")], 2101, 6.0);
			// Valve has no value, so setting null records no change; the changed keys come from
			// the other two edits.
			model.SetAttributeValue(model[P("Engine/Head/#Valve")], 2101, null);
			Assert.Equal(new ushort[] { 2101 }, model.GetChangedAttributeKeys());
			Assert.False(model.IsChanged(P("Engine/Head/#Valve"), 2101));

			// Only Bore goes back to its nominal of 1; Axis keeps its pending edit.
			model.RevertChanges(P("Engine/#Bore"));
			Assert.Equal(1.0, model[P("Engine/#Bore")].GetNumber(2101));
			Assert.True(model.IsChanged(P("Engine/#Axis"), 2101));

			model.RevertChanges();
			Assert.False(model.HasChanges);
			// After reverting everything, Axis is back to having no value.
			Assert.Null(model[P("Engine/#Axis")].GetNumber(2101));
			Assert.Empty(model.GetChangedAttributeKeys());
		}

		[Theory]
		[InlineData("Engine/Head", "Engine/Head", "An entity cannot be moved into itself.")]
		[InlineData("Engine", "Engine/Head", "An entity cannot be moved into one of its children.")]
		public async Task MoveAsync_IntoItselfOrItsChild_IsRefused(string source, string target, string message)
		{
			// The suffix is source.Length, 11 for "Engine/Head" and 6 for "Engine", so each case
			// gets its own server.
			var model = await Writable("mem://writable-move-" + source.Length);

			var error = await Assert.ThrowsAsync<InvalidOperationException>(() => model.MoveAsync(new[] { P("Engine/#Axis"), P(source) }, P(target)));

			Assert.Equal(message, error.Message);
			// Axis, listed first and valid on its own, is still in place, so the whole call is
			// refused before anything moves.
			Assert.NotNull(Server(model)[P("Engine/#Axis")]);
		}

		[Fact]
		public async Task MoveAsync_MovesSeveralEntities()
		{
			var model = await Writable("mem://writable-move-many");

			await model.MoveAsync(new[] { P("Engine/#Axis"), P("Engine/#Bore") }, P("Engine/Head"));

			Assert.Equal("/Engine/,/Engine/Head/,/Engine/Head/Axis,/Engine/Head/Bore,/Engine/Head/Valve", Tree(Server(model)));
			// The nominal moves with the entity.
			Assert.Equal(1.0, model[P("Engine/Head/#Bore")].GetNumber(2101));
		}

		[Fact]
		public async Task DeleteRange_AndClearPart_RemoveFromTheServer()
		{
			var model = await Writable("mem://writable-delete");
			await model.AddRange(new[] { E("Gear"), E("Gear/Shaft"), E("Gear/#Tooth"), E("Gear/Shaft/#Dia") });
			// A pending edit on an entity that is deleted below.
			model.SetAttributeValue(model[P("Engine/#Axis")], 2101, 4.0);

			// Head and its child Valve are both listed; deleting a parent together with its child
			// is accepted.
			await model.DeleteRange(new[] { P("Engine/Head"), P("Engine/Head/#Valve"), P("Engine/#Axis") });
			// Keeping parts leaves Gear and Gear/Shaft but removes Tooth and Dia.
			await model.ClearPart(P("Gear"), new[] { ClearPartKeepEntities.Parts });

			Assert.Equal("/Engine/,/Gear/,/Engine/Bore,/Gear/Shaft/", Tree(Server(model)));
			Assert.Equal(Tree(Server(model)), Tree(model));
			// Deleting Axis also dropped its pending edit.
			Assert.False(model.HasChanges);
		}

		[Fact]
		public async Task AddRange_WithVersionInfoAndUpdateAttributes_WritesCommentAndUser()
		{
			var model = await Writable("mem://writable-versioned", VersioningType.Server);
			// Static setting, reset in finally so later tests see false again.
			InspectionPlanConfiguration.Configuration.SaveUpdateAttributesToPart = true;
			try
			{
				await model.AddRange(new[] { E("Engine/Pump"), E("Engine/Pump/#Flow") }, new VersionInfo("new pump"), true);
			}
			finally
			{
				InspectionPlanConfiguration.Configuration.SaveUpdateAttributesToPart = false;
			}

			var second = Server(model);
			Assert.Equal("new pump", second[P("Engine/Pump/#Flow")].Comment);
			// The new part gets attribute 1507 and its parent Engine gets 1509, both set to the
			// user name; Head was not touched, so it has no 1509.
			Assert.Equal(Environment.UserName, second[P("Engine/Pump")].GetString(1507));
			Assert.Equal(Environment.UserName, second[P("Engine")].GetString(1509));
			Assert.Null(second[P("Engine/Head")].GetStringOrNull(1509));
		}
	}
}
