using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

// ReSharper disable once CheckNamespace
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The MergingModelOptions class stores options for the inspection plan merging process.
    /// </summary>
    public class MergingModelOptions
    {
        /// <summary>
        /// These four keys are used only by IsMergeAttribute, to protect values on entities that
        /// carry the manual tolerance input attribute.
        /// </summary>
        private const ushort ManualToleranceInputKey = 2583;
        private const ushort LowerSpecificationLimitKey = 2110;
        private const ushort UpperSpecificationLimitKey = 2111;
        private const ushort NominalValueKey = 2101;

        public MergingModelOptions()
        {
            // The constructor goes through Reset, so a new instance and a reset one always start
            // with the same defaults.
            Reset();
        }

        /// <summary>
        /// Gets or sets a value which specifies if the parts of the other model should be imported.
        /// </summary>
        public bool CreateNewParts { get; set; }

        /// <summary>
        /// Gets or sets a value which specifies if the characteristics of the other model should be imported.
        /// </summary>
        public bool CreateNewCharacteristics { get; set; }

        /// <summary>
        /// Gets or sets a value which specifies if attributes of existing items should be updated or not.
        /// </summary>
        public bool UpdateExistingItems { get; set; }

        /// <summary>
        /// Gets or sets a value which specifies if user changed tolerances should be overwritten or not.
        /// Applies only if <see cref="UpdateExistingItems"/> is true.
        /// </summary>
        public bool RespectAttributeManualToleranceInput { get; set; }

        /// <summary>
        /// Gets or sets a value which specifies if only filtered attributes should be applied during import.
        /// </summary>
        public bool UseAttributeFilterForNewEntries { get; set; }

        /// <summary>
        /// Gets or sets a value which specifies if characteristics from the left plan should be imported.
        /// </summary>
        public bool ImportLeftCharacteristics { get; set; }

        /// <summary>
        /// Gets or sets a value which specifies if characteristics from the right plan should be imported.
        /// </summary>
        public bool ImportRightCharacteristics { get; set; }

        /// <summary>
        /// Gets or sets a value which specifies if attributes which don't exist should be skipped. If set to true, these attributes are skipped silently.
        /// If this value is set to false you have to handle the skip of such entities manually.
        /// </summary>
        public bool IgnoreNonExistingAttributes { get; set; }

        /// <summary>
        /// Gets or sets the merge attribute behavior for characteristics.
        /// </summary>
        public AttributeMergeBehavior CharacteristicAttributeMergeBehavior { get; set; }

        /// <summary>
        /// Gets or sets the merge attribute behavior for parts.
        /// </summary>
        public AttributeMergeBehavior PartAttributeMergeBehavior { get; set; }

        /// <summary>
        /// Gets or sets a list of custom attribute keys which should not be merged, if <see cref="PartAttributeMergeBehavior"/> is <see cref="AttributeMergeBehavior.Custom"/>.
        /// Otherwise this option will be ignored.
        /// </summary>
        public HashSet<ushort> CustomPartNonMergeAttributes { get; set; }

        /// <summary>
        /// Gets or sets a list of custom attribute keys which should not be merged, if <see cref="CharacteristicAttributeMergeBehavior"/> is <see cref="AttributeMergeBehavior.Custom"/>.
        /// Otherwise this option will be ignored.
        /// </summary>
        public HashSet<ushort> CustomCharacteristicNonMergeAttributes { get; set; }

        /// <summary>
        /// Gets or sets the value which specifies how to handle all new parts.
        /// </summary>
        public ItemsAction NewPartsAction { get; set; }

        /// <summary>
        /// Gets or sets the value which specifies how to handle all new characteristics.
        /// </summary>
        public ItemsAction NewCharacteristicsAction { get; set; }

        /// <summary>
        /// Gets or sets the value which specifies how to handle all changed items.
        /// </summary>
        public ItemsAction ExistingItemsAction { get; set; }

        /// <summary>
        /// Gets or sets a value which specifies if rounding is enabled when comparing characteristics.
        /// If rounding is enabled, changed numeric values will only be handled if the difference after rounding is greater than 0.
        /// </summary>
        public bool EnableRoundingForValueComparison { get; set; }

        /// <summary>
        /// Gets or sets the number of decimal places for the comparison process.
        /// </summary>
        public int DecimalPlacesForValueComparison { get; set; }

        /// <summary>
        /// Resets the settings to default.
        /// </summary>
        public void Reset()
        {
            RespectAttributeManualToleranceInput = false;
            UseAttributeFilterForNewEntries = true;
            ImportLeftCharacteristics = true;
            ImportRightCharacteristics = true;
            CreateNewParts = true;
            CreateNewCharacteristics = true;
            UpdateExistingItems = true;
            IgnoreNonExistingAttributes = true;
            CharacteristicAttributeMergeBehavior = AttributeMergeBehavior.MergeAllAttributes;
            PartAttributeMergeBehavior = AttributeMergeBehavior.MergeAllAttributes;
            // Reset assigns new empty sets instead of clearing the old ones. A set a caller took
            // earlier keeps its contents. With Custom behaviour and an empty set, every key
            // merges.
            CustomCharacteristicNonMergeAttributes = new HashSet<ushort>();
            CustomPartNonMergeAttributes = new HashSet<ushort>();
            NewPartsAction = ItemsAction.None;
            NewCharacteristicsAction = ItemsAction.None;
            ExistingItemsAction = ItemsAction.None;
            EnableRoundingForValueComparison = false;
            // Reset sets this together with the rounding flag, so enabling rounding later on a
            // reset instance uses three decimal places.
            DecimalPlacesForValueComparison = 3;
        }

        /// <summary>
        /// Specifies if the value of an existing attribute can be overwritten.
        /// </summary>
        /// <param name="entity">The existing entity.</param>
        /// <param name="key">Current enumerated attribute key.</param>
        /// <returns>True if existing entities should be updated, otherwise false.</returns>
        public bool IsMergeAttribute(IInspectionPlanEntity entity, ushort key)
        {
            // When updates are off, no attribute of an existing entity merges, whatever the merge
            // behaviour or custom sets say.
            if (!UpdateExistingItems) return false;
            // This check runs before the common filter, so it can veto a key even under
            // MergeAllAttributes. Entities without the manual tolerance attribute skip it
            // entirely.
            if (RespectAttributeManualToleranceInput && entity.EntityValueExists(ManualToleranceInputKey))
            {
                var manualTolInput = entity[ManualToleranceInputKey].ToString();

                // The markers match case-insensitively anywhere in the text, so "YES" or "Avg
                // value" both count. Only the limit keys, the nominal key and the manual flag
                // itself are blocked. Blocking the flag keeps the marker from being overwritten by
                // a later merge. All other keys still go through the common rule.
                if ((manualTolInput.IndexOf("avg", StringComparison.OrdinalIgnoreCase) > -1 ||
                     manualTolInput.IndexOf("yes", StringComparison.OrdinalIgnoreCase) > -1 ||
                     manualTolInput.IndexOf("ja", StringComparison.OrdinalIgnoreCase) > -1) &&
                    (key == LowerSpecificationLimitKey ||
                     key == UpperSpecificationLimitKey ||
                     key == NominalValueKey ||
                     key == ManualToleranceInputKey))
                    return false;
            }

            return IsCommonMergeAttribute(entity, key);
        }

        /// <summary>
        /// Specifies if a previously non set attribute of an imported entity should be merged.
        /// </summary>
        /// <param name="entity">The existing entity.</param>
        /// <param name="key">Current enumerated attribute key.</param>
        /// <returns>True if new entities should be set, otherwise false.</returns>
        public bool IsMergeAttributeOfNewEntry(IInspectionPlanEntity entity, ushort key)
        {
            // With the filter off, a new entry takes every attribute. UpdateExistingItems and the
            // manual tolerance rule are never consulted for new entries.
            if (!UseAttributeFilterForNewEntries) return true;
            return IsCommonMergeAttribute(entity, key);
        }

        private bool IsCommonMergeAttribute(IInspectionPlanEntity entity, ushort key)
        {
            // Every type other than Part uses the characteristic settings. A behaviour other than
            // MergeAllAttributes or Custom makes every key non-mergeable.
            if (entity.Type == InspectionPlanEntity.Part)
                return PartAttributeMergeBehavior == AttributeMergeBehavior.MergeAllAttributes ||
                    (PartAttributeMergeBehavior == AttributeMergeBehavior.Custom && !CustomPartNonMergeAttributes.Contains(key));

            return CharacteristicAttributeMergeBehavior == AttributeMergeBehavior.MergeAllAttributes ||
                   (CharacteristicAttributeMergeBehavior == AttributeMergeBehavior.Custom && !CustomCharacteristicNonMergeAttributes.Contains(key));
        }

        /// <summary>
        /// Sets the attribute merge behavior for items of the given type.
        /// </summary>
        /// <param name="type">The entity type.</param>
        /// <param name="behavior">The merge behavior.</param>
        /// <param name="customNonMergeAttributes">The custom non merge attributes.</param>
        public void SetAttributeMergeBehavior(InspectionPlanEntity type, AttributeMergeBehavior behavior, IEnumerable<ushort> customNonMergeAttributes)
        {
            // The keys are copied into a new set, so later changes to the caller's collection have
            // no effect here. Null counts as no excluded keys.
            var nonMergeAttributes = customNonMergeAttributes != null ? new HashSet<ushort>(customNonMergeAttributes) : new HashSet<ushort>();
            if (type == InspectionPlanEntity.Part)
            {
                // SetEquals ignores order and duplicates, so {2, 1, 2} equals {1, 2}. When nothing
                // changes, the current set instance is kept.
                if (PartAttributeMergeBehavior == behavior && CustomPartNonMergeAttributes.SetEquals(nonMergeAttributes))
                    return;

                PartAttributeMergeBehavior = behavior;
                CustomPartNonMergeAttributes = nonMergeAttributes;
            }
            else
            {
                // Any type other than Part is stored in the characteristic settings.
                if (CharacteristicAttributeMergeBehavior == behavior && CustomCharacteristicNonMergeAttributes.SetEquals(nonMergeAttributes))
                    return;

                CharacteristicAttributeMergeBehavior = behavior;
                CustomCharacteristicNonMergeAttributes = nonMergeAttributes;
            }
        }
    }
}
