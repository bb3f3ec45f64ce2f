/*
 * Tests the filtering model wrapped around a model connected to an in-memory server that holds a
 * small fixed tree. NameFilter matches entities whose name contains a string and counts open
 * filter operations. It raises Changed when its name is set, so the tests can check that the
 * filtering model brackets its work and refreshes on changes. The tests cover which entities stay
 * visible, how the options narrow the tree, and when FilterChanged and ItemsFetched fire.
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

	public class FilteringInspectionPlanModelTests
	{
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();
		private static readonly PathInformation Engine = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Engine"));
		/// <summary>
		/// Gear is a part below Engine, so Tooth is two levels down.
		/// </summary>
		private static readonly PathInformation Gear = Engine + new PathElement(InspectionPlanEntity.Part, "Gear");
		private static readonly PathInformation Body = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Body"));

		// Server: Engine with Bore, Shaft and part Gear with Tooth; Body with Hole.
		private static InspectionPlanModel Connect(string url)
		{
			// Callers pass a distinct address per test, and the theory adds its parameters to the
			// address.
			var connection = new DatabaseConnection(url, "test");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				// The parts are created first, before the characteristics placed under them. Wait
				// blocks until each call completes.
				database.DataServiceRest.CreateParts(new[] { Engine, Gear, Body }.Select(p => new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = p }).ToArray()).Wait();
				var characteristics = new[] { C(Engine, "Bore"), C(Engine, "Shaft"), C(Gear, "Tooth"), C(Body, "Hole") };
				database.DataServiceRest.CreateCharacteristics(characteristics.Select(p => new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = p }).ToArray()).Wait();
			}
			var model = new InspectionPlanModel(Factory);
			model.Connect(connection);
			// Fetches the whole tree up front, before the model is handed to the filtering model.
			model.FetchAll();
			return model;
		}

		private static PathInformation C(PathInformation part, string name)
		{
			return part + new PathElement(InspectionPlanEntity.Characteristic, name);
		}

		internal static string Names(IEnumerable<IInspectionPlanEntity> entities)
		{
			// Sorting the names keeps assertions independent of the order in which children are
			// returned.
			return string.Join(",", entities.Select(e => e.Path.Name).OrderBy(n => n));
		}

		private sealed class NameFilter : IFilter
		{
			private string _Name;

			public NameFilter(string name, PathInformation root = null)
			{
				_Name = name;
				Root = root;
			}

			public event EventHandler<EventArgs> Changed;

			public PathInformation Root { get; }

			/// <summary>
			/// Goes up on begin and down on end, so zero means every begin was matched by an end.
			/// </summary>
			public int Operations { get; private set; }

			public void BeginFilterOperation() => Operations++;

			public void EndFilterOperation() => Operations--;

			/// <summary>
			/// Case-sensitive, ordinal substring test on the entity's name.
			/// </summary>
			public bool IsDirectMatch(IInspectionPlanEntity entity) => entity.Path.Name.Contains(_Name);

			public void SetName(string name)
			{
				_Name = name;
				// Raising Changed lets a filtering model that listens re-evaluate the view.
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}

		[Fact]
		public void Filter_ShowsMatchesWithTheirParents()
		{
			// With HideFilteredItems, only Tooth and its ancestors Engine and Gear remain; Body
			// has no match and is hidden.
			var filtering = new FilteringInspectionPlanModel(Connect("mem://filter-match"), new NameFilter("Tooth")) { HideFilteredItems = true };

			Assert.Equal("Engine", Names(filtering.GetChildren(PathInformation.Root, true)));
			Assert.Equal("Gear", Names(filtering.GetChildren(Engine, true)));
			Assert.Equal("Tooth", Names(filtering.GetChildrenAsync(Gear, true).Result));
			Assert.Equal("Engine,Gear,Tooth", Names(filtering.EnumerateDescendants(PathInformation.Root, EnumerationMode.AllBreadthFirst, false)));
			Assert.Equal(InspectionPlanEntityChildrenState.HasChildren, filtering.HasChildren(Gear));
			Assert.Equal(InspectionPlanEntityChildrenState.HasNoChildren, filtering.HasChildren(Body));
			Assert.Equal(0, ((NameFilter)filtering.Filter).Operations);
		}

		/// <summary>
		/// In every case Shaft, whose name lacks "o", is absent below Engine, and Gear stays
		/// because it holds Tooth. ShowPartsOnly removes the characteristic Bore. Hiding with
		/// "Tooth" leaves only Engine at the root, and a restriction to Body leaves Body alone at
		/// the root with nothing below Engine.
		/// </summary>
		[Theory]
		[InlineData(false, false, "o", null, "Body,Engine", "Bore,Gear")]
		[InlineData(false, true, "o", null, "Body,Engine", "Gear")]
		[InlineData(true, false, "Tooth", null, "Engine", "Gear")]
		[InlineData(false, false, "o", "Body", "Body", "")]
		public void Options_HidePartsOnlyAndPathRestrictions(bool hide, bool partsOnly, string name, string restriction, string rootChildren, string engineChildren)
		{
			var filtering = new FilteringInspectionPlanModel(Connect("mem://filter-options-" + hide + partsOnly + name + restriction), new NameFilter(name))
			{
				HideFilteredItems = hide,
				ShowPartsOnly = partsOnly,
				PathRestrictions = restriction == null ? null : new[] { new PathInformation(new PathElement(InspectionPlanEntity.Part, restriction)) }
			};

			Assert.Equal(rootChildren, Names(filtering.GetChildren(PathInformation.Root, true)));
			Assert.Equal(engineChildren, Names(filtering.GetChildren(Engine, true)));
		}

		[Fact]
		public void Filter_RootLimitsTheScope()
		{
			// The filter's root is Gear, so only Tooth matches, and Bore and Body drop out even
			// though their names contain "o".
			var filtering = new FilteringInspectionPlanModel(Connect("mem://filter-root"), new NameFilter("o", Gear));

			Assert.Equal("Engine", Names(filtering.GetChildren(PathInformation.Root, true)));
			Assert.Equal("Gear,Tooth", Names(filtering.EnumerateDescendants(Engine, EnumerationMode.AllBreadthFirst, false)));
		}

		[Fact]
		public void FilterChanged_WhenTheFilterIsReplaced_AndAChangeInsideRefreshesTheView()
		{
			var filter = new NameFilter("Tooth");
			var filtering = new FilteringInspectionPlanModel(Connect("mem://filter-changed"), filter) { HideFilteredItems = true };
			var changed = 0;
			var fetched = 0;
			filtering.FilterChanged += (s, e) => changed++;
			filtering.ItemsFetched += (s, e) => fetched++;
			Assert.Equal("Engine", Names(filtering.GetChildren(PathInformation.Root, true)));

			// Changing the name inside the current filter refreshes the view without replacing the
			// filter.
			filter.SetName("Hole");
			Assert.Equal("Body", Names(filtering.GetChildren(PathInformation.Root, true)));

			// After the replacement, SetName on the old filter no longer changes what is shown,
			// and assigning the current filter again changes nothing. Over these steps
			// FilterChanged fires once and ItemsFetched twice.
			filtering.Filter = new NameFilter("Bore");
			filter.SetName("Tooth");
			filtering.Filter = filtering.Filter;
			Assert.Equal("Bore", Names(filtering.GetChildren(Engine, true)));
			Assert.Equal(1, changed);
			Assert.Equal(2, fetched);
			// A null filter is rejected.
			Assert.Throws<ArgumentException>(() => filtering.Filter = null);
		}
	}
}
