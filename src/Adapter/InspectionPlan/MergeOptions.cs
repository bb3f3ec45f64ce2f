/*
 * Holds the settings for merging inspection plan data. Reset supplies the defaults, and the
 * constructor calls it. Callers can change the properties and collections directly. Readers using
 * IReadOnlyMergeOptions get the collections only through the Get methods, which wrap the current
 * instance in a ReadOnlySetView or ReadOnlyList. The overwrite mode is stored as a string and
 * turned back into an enum on request.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
  public sealed class MergeOptions : IReadOnlyMergeOptions
  {
    #region constructors
    /// <summary>
    /// Calling Reset here means every collection starts non-null and a new object matches a reset
    /// one.
    /// </summary>
    public MergeOptions()
    {
      Reset();
    }
    #endregion
    #region properties

    public HashSet<ushort> ExtendExistingMeasurementsKeys { get; set; }
    public HashSet<ushort> CustomPartNonMergeAttributes { get; set; }
    public HashSet<ushort> CustomCharacteristicNonMergeAttributes { get; set; }
    public List<CatalogOptions> CatalogsOptions { get; set; }
    public List<AttributeFallbackValue> AttributeFallbackValues { get; set; }

    #endregion

    /// <summary>
    /// Sets all options like after creation of the object.
    /// </summary>
    public void Reset()
    {
      // Reset assigns new collection instances instead of clearing the existing ones, so a set or
      // list a caller passed in through a setter is left untouched.
      ExtendExistingMeasurementsKeys = new HashSet<ushort>();
      ParseRawData = true;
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
      CustomCharacteristicNonMergeAttributes = new HashSet<ushort>();
      CustomPartNonMergeAttributes = new HashSet<ushort>();
      ParseMeasurements = true;
      // Stores the enum's name as text. GetOverwriteExistingValuesEnum parses it back, so
      // assigning any other string makes that method fall back to Always.
      OverwriteExistingValues = InspectionPlan.OverwriteExistingValues.Always.ToString();
      CatalogsOptions = new List<CatalogOptions>();
      NewCatalogsAreExtendable = true;
      NewPartsAction = ItemsAction.None;
      NewCharacteristicsAction = ItemsAction.None;
      ExistingItemsAction = ItemsAction.None;
      AttributeFallbackValues = new List<AttributeFallbackValue>();
      EnableRoundingForValueComparison = false;
      DecimalPlacesForValueComparison = 3;
      PreventRootUpdates = false;
    }

    /// <summary>
    /// Sets merge behavior and custom non merge attributes for part or characteristic
    /// </summary>
    public void SetAttributeMergeBehavior(InspectionPlanEntity type, AttributeMergeBehavior behavior, IEnumerable<ushort> customNonMergeAttributes)
    {
      // A null argument counts as an empty set. The sequence is copied into a new HashSet, which
      // also drops duplicates, so later changes to the caller's collection don't reach these
      // options.
      var nonMergeAttributes = customNonMergeAttributes != null ? new HashSet<ushort>(customNonMergeAttributes) : new HashSet<ushort>();

      // Only Part selects the part settings; any other entity value updates the characteristic
      // settings.
      if (type == InspectionPlanEntity.Part)
      {
        // The properties are replaced only when something differs, compared as sets. For example,
        // if the current state is MergeAllAttributes with {1, 2}, passing the same behavior with
        // [2, 1, 1] gives SetEquals true, so the existing set instance is kept.
        if (PartAttributeMergeBehavior != behavior ||
            !CustomPartNonMergeAttributes.SetEquals(nonMergeAttributes))
        {
          PartAttributeMergeBehavior = behavior;
          CustomPartNonMergeAttributes = nonMergeAttributes;
        }
      }
      else
      {
        if (CharacteristicAttributeMergeBehavior != behavior ||
            !CustomCharacteristicNonMergeAttributes.SetEquals(nonMergeAttributes))
        {
          CharacteristicAttributeMergeBehavior = behavior;
          CustomCharacteristicNonMergeAttributes = nonMergeAttributes;
        }
      }
    }

    #region IReadOnlyMergeOptions Members

    public bool ParseRawData { get; set; }

    public bool RespectAttributeManualToleranceInput { get; set; }

    public bool UseAttributeFilterForNewEntries { get; set; }

    public bool ImportLeftCharacteristics { get; set; }

    public bool ImportRightCharacteristics { get; set; }

    public bool CreateNewParts { get; set; }

    public bool CreateNewCharacteristics { get; set; }

    public bool UpdateExistingItems { get; set; }

    public bool IgnoreNonExistingAttributes { get; set; }

    public AttributeMergeBehavior CharacteristicAttributeMergeBehavior { get; set; }

    public AttributeMergeBehavior PartAttributeMergeBehavior { get; set; }

    /// <summary>
    /// Each call wraps whatever set the property holds at that moment, so a set assigned later by
    /// SetAttributeMergeBehavior or Reset appears in the next call.
    /// </summary>
    public ReadOnlySetView<ushort> GetCustomPartNonMergeAttributes()
    {
      return new ReadOnlySetView<ushort>(CustomPartNonMergeAttributes);
    }

    public ReadOnlySetView<ushort> GetCustomCharacteristicNonMergeAttributes()
    {
      return new ReadOnlySetView<ushort>(CustomCharacteristicNonMergeAttributes);
    }
    
    public ReadOnlySetView<ushort> GetExtendExistingMeasurementsKeys()
    {
      return new ReadOnlySetView<ushort>(ExtendExistingMeasurementsKeys);
    }

    public bool ParseMeasurements { get; set; }

    public String OverwriteExistingValues { get; set; }

    public ReadOnlyList<CatalogOptions> GetCatalogsOptions()
    {
      return new ReadOnlyList<CatalogOptions>(CatalogsOptions);
    }

    public bool NewCatalogsAreExtendable { get; set; }

    public ItemsAction NewPartsAction { get; set; }

    public ItemsAction NewCharacteristicsAction { get; set; }

    public ItemsAction ExistingItemsAction { get; set; }

    public bool EnableRoundingForValueComparison { get; set; }

    public int DecimalPlacesForValueComparison { get; set; }

    public ReadOnlyList<AttributeFallbackValue> GetAttributeFallbackValues()
    {
      return new ReadOnlyList<AttributeFallbackValue>(AttributeFallbackValues);
    }

    public OverwriteExistingValues GetOverwriteExistingValuesEnum()
    {
      OverwriteExistingValues overwriteValues;
      // A null string or any name the enum doesn't recognize makes TryParse fail. The method then
      // returns Always, which matches the default that Reset stores.
      if (!Enum.TryParse(OverwriteExistingValues, out overwriteValues))
        return InspectionPlan.OverwriteExistingValues.Always;

      return overwriteValues;
    }

    public bool PreventRootUpdates { get; set; }

    #endregion
  }
}
