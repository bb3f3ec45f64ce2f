/*
 * Tests the merge options: custom per-type lists of attributes that must not merge, Reset back to
 * the defaults, and reading the overwrite mode from text with Always as the fallback. It also
 * tests how MergingModelOptions decides for each attribute key whether an import value replaces an
 * existing one. That decision depends on UpdateExistingItems, on the characteristic's 2583 value
 * when RespectAttributeManualToleranceInput is set, and on UseAttributeFilterForNewEntries for new
 * entries.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	public class MergeOptionsTests
	{
		/// <summary>
		/// Builds a characteristic Bore whose attribute 2583 holds the given text, or has no value
		/// when the text is null.
		/// </summary>
		private static SimpleInspectionPlanEntity Characteristic(string manualToleranceInput)
		{
			var values = new Dictionary<ushort, object>();
			if (manualToleranceInput != null)
			{
				values[2583] = manualToleranceInput;
			}
			var path = new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, "Bore"));
			return new SimpleInspectionPlanEntity(Guid.NewGuid(), 0, DateTime.UtcNow, "", path, InspectionPlanEntity.Characteristic, values);
		}

		[Fact]
		public void MergeOptions_SetAttributeMergeBehaviorAndReset()
		{
			// The view and options are the same object, so changes made through options show up in
			// the read-only view.
			IReadOnlyMergeOptions view = new MergeOptions();
			var options = (MergeOptions)view;
			options.SetAttributeMergeBehavior(InspectionPlanEntity.Part, AttributeMergeBehavior.Custom, new ushort[] { 1001, 1002 });
			// A null key list leaves the custom characteristic list empty.
			options.SetAttributeMergeBehavior(InspectionPlanEntity.Characteristic, AttributeMergeBehavior.Custom, null);
			options.ExtendExistingMeasurementsKeys.Add(4);
			options.CatalogsOptions.Add(new CatalogOptions(Guid.NewGuid()));
			options.AttributeFallbackValues.Add(new AttributeFallbackValue(1001, "x"));

			Assert.Equal(AttributeMergeBehavior.Custom, view.PartAttributeMergeBehavior);
			Assert.Equal(new ushort[] { 1001, 1002 }, view.GetCustomPartNonMergeAttributes().OrderBy(k => k).ToArray());
			Assert.Equal(AttributeMergeBehavior.Custom, view.CharacteristicAttributeMergeBehavior);
			Assert.Empty(view.GetCustomCharacteristicNonMergeAttributes());
			Assert.Single(view.GetExtendExistingMeasurementsKeys());
			Assert.Single(view.GetCatalogsOptions());
			Assert.Single(view.GetAttributeFallbackValues());

			// Reset brings back MergeAllAttributes, empty lists, all four flags true and the mode
			// Always.
			options.Reset();

			Assert.Equal(AttributeMergeBehavior.MergeAllAttributes, view.PartAttributeMergeBehavior);
			Assert.Empty(view.GetCustomPartNonMergeAttributes());
			Assert.Empty(view.GetExtendExistingMeasurementsKeys());
			Assert.Empty(view.GetCatalogsOptions());
			Assert.Empty(view.GetAttributeFallbackValues());
			Assert.True(view.CreateNewParts && view.UpdateExistingItems && view.ParseRawData && view.NewCatalogsAreExtendable);
			Assert.Equal(OverwriteExistingValues.Always, view.GetOverwriteExistingValuesEnum());
		}

		[Theory]
		[InlineData("IfOlder", OverwriteExistingValues.IfOlder)]
		[InlineData("Sometimes", OverwriteExistingValues.Always)]
		public void GetOverwriteExistingValuesEnum_FallsBackToAlways(string value, OverwriteExistingValues expected)
		{
			// Text that names no known mode, such as "Sometimes", gives Always.
			Assert.Equal(expected, new MergeOptions { OverwriteExistingValues = value }.GetOverwriteExistingValuesEnum());
		}

		/// <summary>
		/// With both flags on, "avg" excludes 2110 but keeps 2101, while "yes", "no" and no value
		/// merge every key shown. With RespectAttributeManualToleranceInput off, the value does not
		/// matter. With UpdateExistingItems off, nothing merges into existing entries, but new
		/// entries always take every key.
		/// </summary>
		[Theory]
		[InlineData(true, true, "avg", (ushort)2110, false)]
		[InlineData(true, true, "yes", (ushort)2005, true)]
		[InlineData(true, true, "no", (ushort)2101, true)]
		[InlineData(true, true, null, (ushort)2101, true)]
		[InlineData(true, false, "avg", (ushort)2101, true)]
		[InlineData(false, false, null, (ushort)2005, false)]
		public void MergingModelOptions_IsMergeAttribute_RespectsManualToleranceInput(bool update, bool respect, string manualToleranceInput, ushort key, bool merge)
		{
			var options = new MergingModelOptions { UpdateExistingItems = update, RespectAttributeManualToleranceInput = respect };

			Assert.Equal(merge, options.IsMergeAttribute(Characteristic(manualToleranceInput), key));
			Assert.True(options.IsMergeAttributeOfNewEntry(Characteristic(manualToleranceInput), key));
		}

		[Theory]
		[InlineData(InspectionPlanEntity.Characteristic, true, false, false)]
		[InlineData(InspectionPlanEntity.Characteristic, false, false, true)]
		[InlineData(InspectionPlanEntity.Part, true, true, true)]
		public void MergingModelOptions_CustomBehavior_ExcludesTheListedKeysOfItsType(InspectionPlanEntity type, bool filterNewEntries, bool merge, bool mergeNew)
		{
			var options = new MergingModelOptions { UseAttributeFilterForNewEntries = filterNewEntries };
			options.SetAttributeMergeBehavior(type, AttributeMergeBehavior.Custom, new ushort[] { 2101 });
			// The same call is made twice, and the asserts expect the result of a single call.
			options.SetAttributeMergeBehavior(type, AttributeMergeBehavior.Custom, new ushort[] { 2101 });
			var characteristic = Characteristic(null);

			// For characteristics, 2101 is excluded from existing entries. It is excluded for new
			// entries only when UseAttributeFilterForNewEntries is on. A Part list does not touch
			// a characteristic.
			Assert.Equal(merge, options.IsMergeAttribute(characteristic, 2101));
			Assert.Equal(mergeNew, options.IsMergeAttributeOfNewEntry(characteristic, 2101));
			// A key that is not on the list always merges.
			Assert.True(options.IsMergeAttribute(characteristic, 2102));
		}
	}
}
