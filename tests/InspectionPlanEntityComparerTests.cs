/*
 * Tests the entity comparer: the sibling order each compare mode produces, ordering across
 * different parents, and reading and writing the mode through the XML serializer. E builds an
 * entity from a path spec with an optional parent and one optional attribute. Read runs a write
 * action and returns the single top-level node read back.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System.IO;
	using System.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

	public class InspectionPlanEntityComparerTests
	{
		private static SimpleInspectionPlanEntity E(string spec, ushort key = 0, object value = null, IInspectionPlanEntity parent = null)
		{
			var path = OfflineInspectionPlanModelTests.P(spec);
			var entity = new SimpleInspectionPlanEntity(new SimpleInspectionPlanEntity(path, path.Type), parent);
			// The attribute is set only when a value is given, so key is ignored otherwise.
			if (value != null)
			{
				entity[key] = value;
			}
			return entity;
		}

		// Siblings below part P: group type, category, feature locator, part and characteristic numbers, X/Y/Z names, numbers in names.
		private static readonly SimpleInspectionPlanEntity[] Siblings =
		{
			E("P/#m", WellKnownEntityAttributes.Characteristic.Category, "A"),
			E("P/#k10", WellKnownEntityAttributes.Characteristic.CharacteristicNumber, "10"),
			E("P/#k2", WellKnownEntityAttributes.Characteristic.FeatureLocator, "F"),
			E("P/#X"),
			E("P/#grp", WellKnownEntityAttributes.Characteristic.GroupType, new CatalogEntry { Key = 2 }),
			E("P/#Bore.Y"),
			E("P/Sub10", WellKnownEntityAttributes.Part.PartNumber, "1"),
			E("P/Sub2")
		};

		/// <summary>
		/// Every mode puts the parts first. The two logical modes order Sub2 before Sub10 by the
		/// number in the name, and GroupedLogical swaps k10 and k2 relative to Logical.
		/// CharacteristicNumber puts Sub10, which has a part number, first, and puts k10, which has
		/// a characteristic number, first among the characteristics.
		/// </summary>
		[Theory]
		[InlineData(CompareMode.Logical, "Sub2,Sub10,grp,Bore.Y,X,k2,k10,m")]
		[InlineData(CompareMode.GroupedLogical, "Sub2,Sub10,grp,Bore.Y,X,k10,k2,m")]
		[InlineData(CompareMode.CharacteristicNumber, "Sub10,Sub2,k10,Bore.Y,X,grp,k2,m")]
		public void Create_SortsSiblingsInTheOrderOfItsMode(CompareMode mode, string expected)
		{
			var sorted = Siblings.OrderBy(e => e, InspectionPlanEntityComparer.Create(mode)).Select(e => e.Path.Name);

			Assert.Equal(expected, string.Join(",", sorted));
		}

		[Fact]
		public void Compare_OfDifferentParents_FollowsTheParentsOrder()
		{
			var comparer = InspectionPlanEntityComparer.Default;
			var part = E("P");
			var sub2 = E("P/Sub2", parent: part);
			var sub10 = E("P/Sub10", parent: part);

			// Children of different parents follow their parents' order, so Sub2's child precedes
			// Sub10's child whatever their own names.
			Assert.True(comparer.Compare(E("P/Sub10/#a", parent: sub10), E("P/Sub2/#z", parent: sub2)) > 0);
			// A child of Sub10 sorts before a characteristic directly below P.
			Assert.True(comparer.Compare(E("P/Sub10/#a", parent: sub10), E("P/#a", parent: part)) < 0);
			// A parent sorts before its own child, and any entity sorts after null.
			Assert.True(comparer.Compare(sub2, E("P/Sub2/#a", parent: sub2)) < 0);
			Assert.True(comparer.Compare(E("P/Sub2/#a", parent: sub2), null) > 0);
		}

		/// <summary>
		/// The CompareMode element is read directly. The older Mode element maps Alphabetical to
		/// Logical, and an unknown element leaves the mode at GroupedLogical.
		/// </summary>
		[Theory]
		[InlineData("CompareMode", "CharacteristicNumber", CompareMode.CharacteristicNumber)]
		[InlineData("Mode", "Alphabetical", CompareMode.Logical)]
		[InlineData("Mode", "CharacteristicNumber", CompareMode.CharacteristicNumber)]
		[InlineData("Other", "Logical", CompareMode.GroupedLogical)]
		public void Deserialize_ReadsTheModeAndTheOldModeElement(string element, string value, CompareMode expected)
		{
			var comparer = new InspectionPlanEntityComparer();

			comparer.Deserialize(Read(node => node.WriteStringElement(element, value)));

			Assert.Equal(expected, comparer.Mode);
		}

		[Fact]
		public void Serialize_LoadsBackWithTheSameMode()
		{
			var loaded = new InspectionPlanEntityComparer();

			Assert.True(loaded.Deserialize(Read(InspectionPlanEntityComparer.Create(CompareMode.CharacteristicNumber).Serialize)));
			// The written and reloaded comparers compare equal.
			Assert.Equal(InspectionPlanEntityComparer.Create(CompareMode.CharacteristicNumber), loaded);
		}

		private static IReadableNode Read(System.Action<IWritableNode> write)
		{
			var stream = new MemoryStream();
			using (var writer = Serializer.CreateXmlStreamSerializer(stream))
			{
				write(writer);
			}
			// Disposing the writer finishes the XML before it is read back; the written element is
			// the only top-level node.
			return Deserializer.CreateXmlStreamDeserializer(new MemoryStream(stream.ToArray())).ReadNodes().Single();
		}
	}
}
