/*
 * Tests of a model that lays an overlay inspection plan over a base plan. Both plans are built
 * offline, with each entity's nominal value under attribute 2101. Reads through the combined model
 * should show the overlay's values and add the overlay's new entities. Further tests check which
 * entities count as overlay entities and that the combined model can be found behind wrapping
 * filter models.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;

	public class CombinedInspectionPlanModelTests
	{
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();

		private static PathInformation P(string spec) => OfflineInspectionPlanModelTests.P(spec);

		private static OfflineInspectionPlanModel Offline(params SimpleInspectionPlanEntity[] entities)
		{
			var model = new OfflineInspectionPlanModel(Factory);
			model.AddRange(entities);
			return model;
		}

		private static SimpleInspectionPlanEntity E(string spec, double? nominal = null)
		{
			var entity = new SimpleInspectionPlanEntity(P(spec), P(spec).Type);
			if (nominal.HasValue)
			{
				entity[2101] = nominal.Value;
			}
			return entity;
		}

		private static string Show(IInspectionPlanEntity[] entities)
		{
			return string.Join(",", entities.Select(e => e.Path.Name + "=" + e.GetNumber(2101)));
		}

		// Base: Engine with Head (part), Axis and Bore (1); overlay: Bore (9) and a new Slot (3).
		private static CombinedInspectionPlanModel Combined()
		{
			var baseModel = Offline(E(""), E("Engine"), E("Engine/Head"), E("Engine/#Bore", 1), E("Engine/#Axis"), E("Engine/Head/#Valve"));
			// Copying the base entity keeps its uuid, so the overlay's Bore stands for the base's
			// Bore and not for a new entity.
			var bore = new SimpleInspectionPlanEntity(baseModel[P("Engine/#Bore")]) { [2101] = 9.0 };
			return new CombinedInspectionPlanModel(baseModel, Offline(bore, E("Engine/#Slot", 3)));
		}

		[Fact]
		public void Reads_ShowTheOverlayValuesOverTheBase()
		{
			var model = Combined();

			Assert.Equal(9.0, model[P("Engine/#Bore")].GetNumber(2101));
			// The lookup uses the base entity's uuid and still gets the overlay value 9.
			Assert.Equal(9.0, model[model.BaseModel[P("Engine/#Bore")].Uuid].GetNumber(2101));
			Assert.Equal("Head=,Axis=,Bore=9,Slot=3", Show(model.GetChildren(P("Engine"), true)));
			Assert.Equal("Head=,Valve=,Axis=,Bore=9,Slot=3", Show(model.EnumerateDescendants(P("Engine"), EnumerationMode.AllBreadthFirst, true).ToArray()));
			Assert.Equal("Axis=,Bore=9,Slot=3", Show(model.EnumerateDescendants(P("Engine"), EnumerationMode.ChildCharacteristics, true).ToArray()));
		}

		[Fact]
		public void IsOverlayEntity_OnlyForEntitiesTheBaseHasNot()
		{
			var model = Combined();

			Assert.True(model.IsOverlayEntity(P("Engine/#Slot")));
			// Bore is not an overlay entity although the overlay changes its value, because the
			// base already has it.
			Assert.False(model.IsOverlayEntity(P("Engine/#Bore")));
			Assert.False(model.IsOverlayEntity(P("Engine/#Axis")));
		}

		[Fact]
		public void FindCombinedInspectionPlanModel_LooksThroughWrappingModels()
		{
			var combined = Combined();
			var wrapped = new FilteringInspectionPlanModel(new FilteringInspectionPlanModel(combined, new NoFilter()), new NoFilter());

			Assert.Same(combined, CombinedInspectionPlanModel.FindCombinedInspectionPlanModel(wrapped));
			// Without a combined model anywhere in the chain, the search yields null.
			Assert.Null(CombinedInspectionPlanModel.FindCombinedInspectionPlanModel(new FilteringInspectionPlanModel(Offline(), new NoFilter())));
		}

		/// <summary>
		/// A filter that lets every entity through, starting at the root; the tests never raise its
		/// Changed event.
		/// </summary>
		private sealed class NoFilter : IFilter
		{
			public event EventHandler<EventArgs> Changed;

			public PathInformation Root => PathInformation.Root;

			public void BeginFilterOperation()
			{
			}

			public void EndFilterOperation()
			{
			}

			public bool IsDirectMatch(IInspectionPlanEntity entity) => true;
		}
	}
}
