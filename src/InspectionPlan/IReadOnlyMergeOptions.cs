namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;

	/// <summary>
	/// A set of options which can be used to configure merging of two <see cref="AbstractInspectionPlanModel"/>s.
	/// </summary>
	public interface IReadOnlyMergeOptions
	{
		/// <summary>
		/// Gets a value indicating whether the raw data of the measurements and calypso formplots should be parsed.
		/// </summary>
		bool ParseRawData
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether the manual attribute values of characteristics should import nominal, upper, lower, and partial zone from manually entered attribute values if present.
		/// </summary>
		bool RespectAttributeManualToleranceInput
		{
			get;
		}
		
		/// <summary>
		/// Gets a value indicating whether the model to merge should additionally use an attribute filter on new entries.
		/// </summary>
		bool UseAttributeFilterForNewEntries
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether the left characteristics should imported (red triangle).
		/// </summary>
		bool ImportLeftCharacteristics
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether the right characteristics should imported (blue triangle).
		/// </summary>
		bool ImportRightCharacteristics
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether new parts should be created.
		/// </summary>
		bool CreateNewParts
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether new characteristics should be created.
		/// </summary>
		bool CreateNewCharacteristics
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether existing items should be updated.
		/// </summary>
		bool UpdateExistingItems
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether non existing attributes during merge should be ignored instead of creating an issue.
		/// </summary>
		bool IgnoreNonExistingAttributes
		{
			get;
		}

		/// <summary>
		/// Gets the behavior of characteristics attribute merging.
		/// </summary>
		AttributeMergeBehavior CharacteristicAttributeMergeBehavior
		{
			get;
		}

		/// <summary>
		/// Gets the behavior of part attribute merging.
		/// </summary>
		AttributeMergeBehavior PartAttributeMergeBehavior
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether measurements should be converted and merged as measurements.
		/// </summary>
		bool ParseMeasurements
		{
			get;
		}

		/// <summary>
		/// Text form of the setting; GetOverwriteExistingValuesEnum returns it as the
		/// OverwriteExistingValues enum.
		/// </summary>
		string OverwriteExistingValues
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether new catalogs from another connection can be added to existing catalogs on the new connection.
		/// </summary>
		bool NewCatalogsAreExtendable
		{
			get;
		}

		/// <summary>
		/// Severity reported when a new part breaks an item rule: None, Info, Warning or Error.
		/// </summary>
		ItemsAction NewPartsAction
		{
			get;
		}

		/// <summary>
		/// Same severity choice, applied to new characteristics.
		/// </summary>
		ItemsAction NewCharacteristicsAction
		{
			get;
		}

		/// <summary>
		/// Same severity choice, applied to items that already exist.
		/// </summary>
		ItemsAction ExistingItemsAction
		{
			get;
		}

		bool EnableRoundingForValueComparison
		{
			get;
		}

		/// <summary>
		/// Decimal places used when rounding is enabled; at 2, 0.123 and 0.124 both round to 0.12.
		/// </summary>
		int DecimalPlacesForValueComparison
		{
			get;
		}

		bool PreventRootUpdates
		{
			get;
		}

		/// <summary>
		/// Gets a copy of the merge settings to exclude part attributes from merging.
		/// </summary>
		/// <returns>The set of merge settings to exclude part attributes from merging.</returns>
		ReadOnlySetView<ushort> GetCustomPartNonMergeAttributes();

		/// <summary>
		/// Gets a copy of the merge settings to exclude characteristic attributes from merging.
		/// </summary>
		/// <returns>The set of merge settings to exclude characteristic attributes from merging.</returns>
		ReadOnlySetView<ushort> GetCustomCharacteristicNonMergeAttributes();

		/// <summary>
		/// A read-only view of ushort attribute keys, the same kind of key the entity getters take.
		/// </summary>
		ReadOnlySetView<ushort> GetExtendExistingMeasurementsKeys();

		ReadOnlyList<CatalogOptions> GetCatalogsOptions();

		ReadOnlyList<AttributeFallbackValue> GetAttributeFallbackValues();

		/// <summary>
		/// Typed counterpart of the string OverwriteExistingValues property: Always, IfOlder or
		/// Never.
		/// </summary>
		OverwriteExistingValues GetOverwriteExistingValuesEnum();
	}
}
