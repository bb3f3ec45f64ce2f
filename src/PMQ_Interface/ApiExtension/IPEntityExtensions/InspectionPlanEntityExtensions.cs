#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using Zenlelio.WELVIREL.PiWeb.Metrology.Precision;
using Zenlelio.WELVIREL.PiWeb.Metrology;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Statistics.Integration;
#endregion

#pragma warning disable 0618
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using DataService.Rest;

	public static class InspectionPlanEntityExtensions
	{
		#region Delegates

		/// <summary>
		/// Receives the nominal and the newly entered value and returns the paired value to store,
		/// or null.
		/// </summary>
		delegate double? CalculateAllowanceValue(double? nominalValue, double? toleranceValue);

		#endregion

		#region General

		/// <summary>
		/// Indicates whether the entity is a part.
		/// </summary>
		/// <param name="entity">An inspection plan entity.</param>
		/// <returns>Returns true if the entity is a part. Otherwise false.</returns>
		public static bool IsPart(this IInspectionPlanEntity entity)
		{
			return entity.Type == InspectionPlanEntity.Part;
		}

		/// <summary>
		/// Indicates whether the entity is a characteristic.
		/// </summary>
		/// <param name="entity">An inspection plan entity.</param>
		/// <returns>Returns true if the entity is a characteristc. Otherwise false.</returns>
		public static bool IsCharacteristic(this IInspectionPlanEntity entity)
		{
			return entity.Type == InspectionPlanEntity.Characteristic;
		}

		/// <summary>
		/// Gets the path of the entity.
		/// </summary>
		/// <param name="entity">An inspection plan entity.</param>
		/// <returns>The path of the entity.</returns>
		public static PathInformation GetPath(this IInspectionPlanEntity entity)
		{
			return entity.Path;
		}

		/// <summary>
		/// Indicates whether the entity is a calculated characteristic.
		/// </summary>
		/// <param name="entity">An inspection plan entity or null.</param>
		/// <returns>Returns true if the entity is a calculated characteristc. Otherwise false.</returns>
		public static bool IsCalculatedCharacteristic(this IInspectionPlanEntity entity)
		{
			if (entity == null)
			{
				return false;
			}

			// A characteristic counts as calculated when it has a non-empty formula.
			return !string.IsNullOrEmpty(entity.GetFormula());
		}

		/// <summary>
		/// Gets the formula of the entity.
		/// </summary>
		/// <param name="entity">An inspection plan entity or null.</param>
		/// <returns>The formula of the entity.</returns>
		public static string GetFormula(this IInspectionPlanEntity entity)
		{
			if (entity == null)
			{
				return "";
			}

			return entity.GetString(WellKnownEntityAttributes.Characteristic.Formula);
		}

		/// <summary>
		/// Gets the paths for an enumerable of entities.
		/// </summary>
		/// <param name="entities">An enumerable of entities.</param>
		/// <returns>The paths of the entities.</returns>
		public static IEnumerable<PathInformation> GetPaths(this IEnumerable<IInspectionPlanEntity> entities)
		{
			// Select is deferred, so the paths are read only when the result is enumerated.
			return System.Linq.Enumerable.Select(entities, GetPath);
		}
		#endregion

		#region Coordinate System Handling

		/// <summary>
		/// Returns the three letter coordinate type of a characteristic.
		/// </summary>
		/// <param name="characteristic">The characteristic.</param>
		/// <returns>A three letter coordinate type of the characteristic. Null if this type cannot be determined.</returns>
		public static string GetCoordinateType(this IInspectionPlanEntity characteristic)
		{
			// Takes the text after the last dot in upper case, so "Pt1.xyz" gives "XYZ". Returns
			// null when there is no dot, or when the name starts or ends with the dot.
			var dotIndex = characteristic.Path.Name.LastIndexOf('.');

			if (dotIndex <= 0 || dotIndex + 1 >= characteristic.Path.Name.Length)
			{
				return null;
			}

			dotIndex++;
			return characteristic.Path.Name.Substring(dotIndex, characteristic.Path.Name.Length - dotIndex).ToUpper();
		}
		#endregion

		#region Decimals Handling

		/// <summary>
		/// Gets the decimals.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns>A valid precision value or null!</returns>
		public static int? GetDecimals(this IInspectionPlanEntity entity)
		{
			int? decimals = null;
			if (entity != null)
			{
				// Only a double attribute counts. The cast truncates toward zero, so 2.7 becomes 2
				// before validation. A missing or non-double value passes null to the validator.
				decimals = DecimalPrecisionValidator.ValidatePrecision(entity.GetNumber(WellKnownEntityAttributes.Characteristic.Decimals) is double ? (int)(double)entity.GetNumber(WellKnownEntityAttributes.Characteristic.Decimals) : (int?)null);
			}
			return decimals;
		}

		/// <summary>
		/// Gets the unit of the desired value/nominal value of the characteristic.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns>A string containing the unit</returns>
		public static string GetUnit(this IInspectionPlanEntity entity)
		{
			if (entity == null)
			{
				return string.Empty;
			}

			return entity.GetString(WellKnownEntityAttributes.Characteristic.DesiredUnit);
		}

		#endregion

		#region Tolerance Handling

		/// <summary>
		/// Gets the nominal value of the entity.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns>The Nominal value</returns>
		public static double? GetNominal(this IInspectionPlanEntity entity)
		{
			double? nominal = null;
			if (entity != null)
			{
				nominal = entity.GetNumber(WellKnownEntityAttributes.Characteristic.Nominal);
			}
			return nominal;
		}

		/// <summary>
		/// Gets the desired value in the desired unit.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns>The desired value</returns>
		public static double? GetDesired(this IInspectionPlanEntity entity)
		{
			double? desired = null;
			if (entity != null)
			{
				desired = entity.GetNumber(WellKnownEntityAttributes.Characteristic.Desired);
			}
			return desired;
		}


		/// <summary>
		/// Determines whether the entity has a natural lower border.
		/// </summary>
		/// <returns><c>true</c> if the entity has a natural lower border; otherwise, <c>false</c>.</returns>
		public static bool HasNaturalLowerBorder(this IInspectionPlanEntity entity)
		{
			var limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity));
			return limitProvider.IsLowerBoundaryNatural();
		}

		/// <summary>
		/// Determines whether the entity has a natural upper border.
		/// </summary>
		/// <returns><c>true</c> if the entity has a natural upper border; otherwise, <c>false</c>.</returns>
		public static bool HasNaturalUpperBorder(this IInspectionPlanEntity entity)
		{
			var limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity));
			return limitProvider.IsUpperBoundaryNatural();
		}

		/// <summary>
		/// Gets the tolerances of the entity.
		/// </summary>
		/// <returns>The tolerances.</returns>
		public static Tolerance GetTolerances(this IInspectionPlanEntity entity)
		{
			var limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity));
			return limitProvider.GetTolerance();
		}

		/// <summary>
		/// Gets the limit for a certain limit (quality or control chart limit).
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="limit">The limit.</param>
		/// <param name="config">The tolerance limits configuration.</param>
		/// <returns></returns>
		public static Tolerance GetLimit(this IInspectionPlanEntity entity, WellKnownToleranceLimits limit, ToleranceLimitsConfiguration config)
		{
			var limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity));
			return limitProvider.GetLimit(limit, config);
		}

		/// <summary>
		/// Gets the limit for a certain limit (quality or control chart limit).
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="limit">The limit.</param>
		/// <param name="toleranceUsageMode">The tolerance usage mode.</param>
		/// <returns></returns>
		public static Tolerance GetLimit(this IInspectionPlanEntity entity, ToleranceLimits limit, ToleranceUsageMode toleranceUsageMode)
		{

			var limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity));
			return limitProvider.GetLimit(limit, toleranceUsageMode);

		}

		/// <summary>
		/// Gets the percentage limit value.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="limitsConfiguration">The limits configuration.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public static double? GetLimitPercentageValue(this IInspectionPlanEntity entity, ToleranceLimitsConfiguration limitsConfiguration, WritableInspectionPlanModel inspectionPlan, ushort key)
		{
			// Keys not configured for characteristics give null without reading the entity.
			if (!inspectionPlan.Configuration.IsCharacteristicKey(key))
			{
				return null;
			}

			var limitValue = entity.GetNumber(key);
			if (limitValue != null)
			{
				var limitUsageProvider = new LimitUsageProvider(new InspectionPlanEntityAttributeValueProvider(entity), limitsConfiguration);

				var limitUsage = limitUsageProvider.GetLimitUsage(limitValue.Value);

				// Limit usage is a fraction; it is scaled to percent and made positive, so a usage
				// of -0.8 reports 80.
				double? percentageUsage = limitUsage * 100;

				if (percentageUsage != null)
				{
					return Math.Abs((double)percentageUsage);
				}
			}

			return null;
		}

		/// <summary>
		/// Sets the manual tolerance input flag.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		public static void SetManualToleranceInput(this IInspectionPlanEntity entity, WritableInspectionPlanModel inspectionPlan)
		{
			var toleranceInputCatalog = inspectionPlan.Catalogs.GetCatalogue(WellKnownEntityAttributes.Characteristic.ToleranceInput, inspectionPlan.Configuration);
			if (toleranceInputCatalog != null)
			{
				// The catalog entry is picked by its list position equal to the enum value, not by
				// entry key, so the catalog order has to match the enum.
				inspectionPlan.SetAttributeValue(entity, WellKnownEntityAttributes.Characteristic.ToleranceInput, toleranceInputCatalog.CatalogEntries[(int)WellKnownCatalogEntries.Characteristic.ToleranceInput.ManualToleranceInput]);
			}
		}


		/// <summary>
		/// Sets the lower specification limit.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if changed.</returns>>
		public static bool SetLowerSpecificationLimit(this IInspectionPlanEntity entity, WritableInspectionPlanModel inspectionPlan, object value)
		{
			return entity.SetToleranceValue(inspectionPlan, value, WellKnownEntityAttributes.Characteristic.LowerSpecificationLimit, WellKnownEntityAttributes.Characteristic.LowerTolerance, CalculateAllowanceValueForSpecificationLimit);
		}

		/// <summary>
		/// Sets the lower tolerance.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if changed.</returns>
		public static bool SetLowerTolerance(this IInspectionPlanEntity entity, WritableInspectionPlanModel inspectionPlan, object value)
		{
			return entity.SetToleranceValue(inspectionPlan, value, WellKnownEntityAttributes.Characteristic.LowerTolerance, WellKnownEntityAttributes.Characteristic.LowerSpecificationLimit, CalculateAllowanceValueForTolerance);
		}

		/// <summary>
		/// Sets the upper specification limit.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if changed.</returns>
		public static bool SetUpperSpecificationLimit(this IInspectionPlanEntity entity, WritableInspectionPlanModel inspectionPlan, object value)
		{
			return entity.SetToleranceValue(inspectionPlan, value, WellKnownEntityAttributes.Characteristic.UpperSpecificationLimit, WellKnownEntityAttributes.Characteristic.UpperTolerance, CalculateAllowanceValueForSpecificationLimit);
		}

		/// <summary>
		/// Sets the upper tolerance.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if changed.</returns>
		public static bool SetUpperTolerance(this IInspectionPlanEntity entity, WritableInspectionPlanModel inspectionPlan, object value)
		{
			return entity.SetToleranceValue(inspectionPlan, value, WellKnownEntityAttributes.Characteristic.UpperTolerance, WellKnownEntityAttributes.Characteristic.UpperSpecificationLimit, CalculateAllowanceValueForTolerance);
		}

		/// <summary>
		/// Sets a (upper/lower) tolerance-value.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="value">The value.</param>
		/// <param name="limitKey">The limit key.</param>
		/// <param name="allowanceKey">The allowance key.</param>
		/// <param name="calculateAllowanceValue">The calculate allowance value.</param>
		/// <returns>True if changed</returns>
		static bool SetToleranceValue(this IInspectionPlanEntity entity, WritableInspectionPlanModel inspectionPlan, object value, ushort limitKey, ushort allowanceKey, CalculateAllowanceValue calculateAllowanceValue)
		{
			// The nominal is read before the limit is written. value must be DBNull, null or a
			// boxed double. DBNull clears the attribute; unboxing any other type, such as a boxed
			// int, throws InvalidCastException.
			var nominal = entity.GetNominal();
			var convertedValue = value == DBNull.Value ? null : (double?)value;
			inspectionPlan.SetAttributeValue(entity, limitKey, convertedValue);
			// The paired value is recalculated only when a nominal exists and its key is
			// configured for characteristics; otherwise only the given value is written. With a
			// nominal present, a null value clears the paired value too.
			if (nominal != null && inspectionPlan.Configuration.IsCharacteristicKey(allowanceKey))
			{
				inspectionPlan.SetAttributeValue(entity, allowanceKey, calculateAllowanceValue(nominal, convertedValue));
			}

			// Both keys are checked because either write may be the one that changed. Any change
			// marks the tolerance input as manual.
			var changed = inspectionPlan.IsChanged(entity.Path, allowanceKey) || inspectionPlan.IsChanged(entity.Path, limitKey);

			if (changed)
			{
				entity.SetManualToleranceInput(inspectionPlan);
			}

			return changed;
		}

		/// <summary>
		/// Calculates the allowance for a tolerance.
		/// </summary>
		/// <param name="nominalValue">The nominal value.</param>
		/// <param name="toleranceValue">The tolerance value.</param>
		/// <returns></returns>
		static double? CalculateAllowanceValueForTolerance(double? nominalValue, double? toleranceValue)
		{
			if (nominalValue == null || toleranceValue == null)
			{
				return null;
			}

			// Turns a tolerance into a specification limit: nominal 10 and tolerance -0.5 give
			// 9.5.
			return nominalValue + toleranceValue;
			
		}

		/// <summary>
		/// Calculates the allowance for a specification limit.
		/// </summary>
		/// <param name="nominalValue">The nominal value.</param>
		/// <param name="toleranceValue">The tolerance value.</param>
		/// <returns></returns>
		static double? CalculateAllowanceValueForSpecificationLimit(double? nominalValue, double? toleranceValue)
		{
			if (toleranceValue == null || nominalValue == null)
			{
				return null;
			}

			// Turns a specification limit into a tolerance relative to the nominal: nominal 10 and
			// limit 9.5 give -0.5.
			return toleranceValue - nominalValue;
		}

		/// <summary>
		/// Sets the limit value.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public static void SetLimitValue(this IInspectionPlanEntity entity, WritableInspectionPlanModel inspectionPlan, ushort key, object value)
		{
			// The conversion happens before the key check, so a value of the wrong type throws
			// even for a key that would be ignored. Keys not configured for characteristics are
			// not written.
			var convertedValue = value == DBNull.Value ? null : (double?)value;
			if (inspectionPlan.Configuration.IsCharacteristicKey(key))
			{
				inspectionPlan.SetAttributeValue(entity, key, convertedValue);
			}
		}

		/// <summary>
		/// Sets the lower limit percentage value.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="limitsConfiguration">The limits configuration.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public static void SetLowerLimitPercentageValue(this IInspectionPlanEntity entity, ToleranceLimitsConfiguration limitsConfiguration, WritableInspectionPlanModel inspectionPlan, ushort key, object value)
		{
			entity.SetLimitPercentageValue(limitsConfiguration, inspectionPlan, key, value, limit => limit.LowerTol);
		}

		/// <summary>
		/// Sets the upper limit percentage value.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="limitsConfiguration">The limits configuration.</param>
		/// <param name="inspectionPlan">The inspection plan.</param>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public static void SetUpperLimitPercentageValue(this IInspectionPlanEntity entity, ToleranceLimitsConfiguration limitsConfiguration, WritableInspectionPlanModel inspectionPlan, ushort key, object value)
		{
			entity.SetLimitPercentageValue(limitsConfiguration, inspectionPlan, key, value, limit => limit.UpperTol);
		}

		static void SetLimitPercentageValue(this IInspectionPlanEntity entity, ToleranceLimitsConfiguration limitsConfiguration, WritableInspectionPlanModel inspectionPlan, ushort key, object value, Func<Tolerance, double?> selectDerivedLimitValue)
		{
			// Keys not configured for characteristics are ignored, and nothing is written.
			if (!inspectionPlan.Configuration.IsCharacteristicKey(key))
			{
				return;
			}
			var convertedValue = value == DBNull.Value ? null : (double?)value;
			double? limitValue = null;

			var originalLimits = GetTolerances(entity);
			// When the tolerances are unbounded or the value is null, limitValue stays null and
			// the key is cleared.
			if (!originalLimits.IsUnbounded && convertedValue != null)
			{
				// The input is a percentage, so 75 becomes a limit usage of 0.75.
				var limitUsage = convertedValue.Value / 100.0;

				var changedLimits = LimitAlgorithms.CalculateAutoLimit(limitsConfiguration.ToleranceUsageMode, limitUsage, Tolerance.Unbounded, originalLimits, entity.GetNominal(), entity.HasNaturalLowerBorder(), entity.HasNaturalUpperBorder());
				limitValue = selectDerivedLimitValue(changedLimits);
				// Rounds to 15 decimal places, the most Math.Round accepts for a double. This
				// trims representation noise, so 0.30000000000000004 is stored as 0.3.
				limitValue = limitValue is double ? Math.Round((double)limitValue, 15, MidpointRounding.AwayFromZero) : (double?)null;
			}

			inspectionPlan.SetAttributeValue(entity, key, limitValue);
		}

		/// <summary>
		/// Gets the limit usage.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="actual">The actual.</param>
		/// <param name="limitKey">The limit key.</param>
		/// <param name="limitsConfiguration">The limits configuration.</param>
		/// <returns></returns>
		public static double? GetLimitUsage(this IInspectionPlanEntity entity, double? actual, WellKnownToleranceLimits limitKey, ToleranceLimitsConfiguration limitsConfiguration)
		{
			// A null entity or actual gives null without building a provider.
			if ((entity == null || actual == null))
			{
				return null;
			}

			var limitUsageProvider = new LimitUsageProvider(new InspectionPlanEntityAttributeValueProvider(entity), limitsConfiguration);

			return limitUsageProvider.GetLimitUsage(actual, limitKey);
		}

		/// <summary>
		/// Gets the limit exceedance.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="actual">The actual.</param>
		/// <param name="limitKey">The limit key.</param>
		/// <param name="limitsConfiguration">The limits configuration.</param>
		/// <returns></returns>
		public static double? GetLimitExceedance(this IInspectionPlanEntity entity, double? actual, WellKnownToleranceLimits limitKey, ToleranceLimitsConfiguration limitsConfiguration)
		{
			if ((entity == null || actual == null))
			{
				return null;
			}

			var limits = entity.GetLimit(limitKey, limitsConfiguration);

			// The upper limit is checked first. The result is signed: actual 10.5 over an upper
			// limit of 10.25 gives 0.25, and actual 9.5 under a lower limit of 9.75 gives -0.25.
			// Within limits, or with no limit on the exceeded side, the result is null.
			if (limits.UpperTol != null && actual.IsGreaterThan(limits.UpperTol))
			{
				return actual - limits.UpperTol;
			}

			if (limits.LowerTol != null && actual.IsLessThan(limits.LowerTol))
			{
				return actual - limits.LowerTol;
			}

			return null;
		}

		public static Tolerance GetControlChartInterval(this IInspectionPlanEntity entity, ControlChartInterval intervalConfiguration, Tolerance calculationResult, bool autoLimit)
		{
			// A null entity gives an unbounded interval.
			if (entity == null)
			{
				return Tolerance.Unbounded;
			}

			var upperKey = intervalConfiguration.UpperLimitKey;
			var lowerKey = intervalConfiguration.LowerLimitKey;

			// Configured limits are read only when both keys are set; otherwise both bounds are
			// null.
			Tolerance configuration = upperKey != null && lowerKey != null
				? new Tolerance(entity.GetNumber((ushort)lowerKey), entity.GetNumber((ushort)upperKey))
				: new Tolerance(null, null);

			return LimitAlgorithms.GetControlChartInterval(autoLimit, configuration, calculationResult, entity.HasNaturalLowerBorder(), entity.HasNaturalUpperBorder());
		}

		#endregion

		#region Characteristic

		/// <summary>
		/// Gets the category of the characteristic.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns></returns>
		public static string GetCategory(this IInspectionPlanEntity entity)
		{
			string category = "";
			if (entity != null)
			{
				category = entity.GetString(WellKnownEntityAttributes.Characteristic.Category);
			}
			return category;
		}

		/// <summary>
		/// Gets the specification of the characteristic.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns></returns>
		public static string CharacteristicSpecification(this IInspectionPlanEntity entity)
		{
			string specification = "";
			if (entity != null)
			{
				specification = entity.GetString(WellKnownEntityAttributes.Characteristic.Specification);
			}
			return specification;
		}

		/// <summary>
		/// Gets the text of the given attribute of the characteristic.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns></returns>
		public static string GetPlotMeasurand(this IInspectionPlanEntity entity, ushort key)
		{
			string value = "";
			if (entity != null)
			{
				value = entity.GetString(key);
			}
			return value;
		}


		/// <summary>
		/// Gets the name of the audit function
		/// </summary>
		/// <param name="entity">The entity.</param>
		public static string GetAuditFunction(this IInspectionPlanEntity entity)
		{
			CatalogEntry catalogEntry = GetAuditEntry(entity);
			// Null when the entity has no audit catalog entry or the attribute is not a string.
			return catalogEntry?.GetAttributeValue(WellKnownEntityAttributes.Catalog.CatalogController.AuditFunction) as string;
		}

		/// <summary>
		/// Gets the catalog entry of the audit function
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns>The catalog entry or null</returns>
		public static CatalogEntry GetAuditEntry(this IInspectionPlanEntity entity)
		{
			return entity?.GetCatalogueEntry(WellKnownEntityAttributes.Characteristic.AuditFunction);
		}

		/// <summary>
		/// Gets the value of an attribute if it is not empty or zero.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="attributeKey">The attribute key.</param>
		public static object GetNoneEmptyAttributeValue(this IInspectionPlanEntity entity, ushort attributeKey)
		{
			if (entity == null)
			{
				return null;
			}

			object value = entity[attributeKey];

			if (value != null)
			{
				CatalogEntry catalogEntry = value as CatalogEntry;

				// A catalog entry with key 0 counts as empty. Only this case means zero; a numeric
				// 0 is kept because its string form is "0".
				if (catalogEntry != null && catalogEntry.Key == 0)
				{
					value = null;
				}
				else if (string.IsNullOrEmpty(Convert.ToString(value)))
				{
					value = null;
				}

			}

			return value;
		}


		/// <summary>
		/// Gets the short name of the characteristic.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="otherCharacteristics"></param>
		public static string GetShortCharacteristicName(this IInspectionPlanEntity entity, IEnumerable<IInspectionPlanEntity> otherCharacteristics)
		{
			// The common parent comes only from the other characteristics' paths; this entity's
			// path counts only if it is in that list.
			return entity.GetShortCharacteristicName(otherCharacteristics.GetPaths().FindCommonParent());
		}

		/// <summary>
		/// Gets the short name of the characteristic.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="commonParentPath"></param>
		public static string GetShortCharacteristicName(this IInspectionPlanEntity entity, PathInformation commonParentPath)
		{
			if (entity == null)
			{
				return "";
			}

			// An entity that is itself the common parent is shown by its full name.
			if (commonParentPath == entity.Path)
			{
				return entity.Name;
			}

			var relativePath = entity.Path.RelativeTo(commonParentPath);
			// Drops a leading element that the next one repeats, ignoring case. The relative path
			// Hole1/Hole1.X becomes Hole1.X, while Hole1/Dia stays Hole1/Dia.
			if (relativePath.Count == 2 && relativePath[1].Value.StartsWith(relativePath[0].Value, StringComparison.OrdinalIgnoreCase))
			{
				relativePath = new PathInformation(relativePath[1]);
			}
			var identifierBuilder = new StringBuilder();
			foreach (var element in relativePath)
			{
				if (identifierBuilder.Length > 0)
				{
					identifierBuilder.Append("/");
				}

				identifierBuilder.Append(element.Value);
			}
			return identifierBuilder.ToString();
		}

		#endregion

		#region Characteristic Type Handling

		/// <summary>
		/// Gets the characteristic type of an entity.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns>The entitys characteristic type OR Unknown.</returns>
		public static WellKnownCatalogEntries.Characteristic.Type GetCharacteristicType(this IInspectionPlanEntity entity)
		{
			var type = entity?.GetCatalogueEntry(WellKnownEntityAttributes.Characteristic.Type);

			if (type == null)
			{
				return WellKnownCatalogEntries.Characteristic.Type.Unknown;
			}

			// Only the Attribute and Measurement keys are mapped; any other key gives Unknown.
			switch (type.Key)
			{
				case (int)WellKnownCatalogEntries.Characteristic.Type.Attribute:
					return WellKnownCatalogEntries.Characteristic.Type.Attribute;
				case (int)WellKnownCatalogEntries.Characteristic.Type.Measurement:
					return WellKnownCatalogEntries.Characteristic.Type.Measurement;
				default:
					return WellKnownCatalogEntries.Characteristic.Type.Unknown;
			}
		}

		/// <summary>
		/// Retrieves the characteristic group type from the entity.
		/// </summary>
		/// <param name="entity">The entity</param>
		/// <returns>The type of the group</returns>
		public static CharacteristicGroupType GetCharacteristicGroupType(this IInspectionPlanEntity entity)
		{
			CharacteristicGroupType groupType = CharacteristicGroupType.None;
			var type = entity?.GetCatalogueEntry(WellKnownEntityAttributes.Characteristic.GroupType);
			// Only catalog key 2 yields Logical; a missing entry or any other key gives None.
			if (type != null && type.Key == 2)
			{
				groupType = CharacteristicGroupType.Logical;
			}

			return groupType;
		}

		/// <summary>
		/// Enumerates through the parents of a characteristic to find a parent that has a group type assigned.
		/// </summary>
		/// <param name="entity">The entity for which a grouping parent should be searched.</param>
		/// <param name="parentEntityLookup">A function that can retrieve entity references based on path information.</param>
		/// <returns>An IInspectionPlanEntity or null, if a grouping parent is found or not.</returns>
		public static IInspectionPlanEntity GetGroupingCharacteristic(this IInspectionPlanEntity entity, Func<PathInformation, IInspectionPlanEntity> parentEntityLookup)
		{
			if ((parentEntityLookup == null) || (entity == null))
			{
				return null;
			}

			// The search starts at the direct parent. That first lookup always runs, even when the
			// parent is the root; further ancestors are looked up only while the path is not the
			// root.
			var parentPath = entity.Path.ParentPath;

			do
			{
				IInspectionPlanEntity parentCandidateEntity = parentEntityLookup(parentPath);

				if (IsParentCandidateValid(parentCandidateEntity))
				{
					return parentCandidateEntity;
				}

				parentPath = parentPath.ParentPath;

				// If parent or root is reached, abort
			} while (!parentPath.IsRoot);

			return null;

			bool IsParentCandidateValid(IInspectionPlanEntity parentCandidateEntityToValidate)
			{
				// A grouping parent must be a characteristic with a non-empty group type. A lookup
				// that returns null simply moves the search one level up.
				if ((parentCandidateEntityToValidate == null) ||
					(parentCandidateEntityToValidate.Type != InspectionPlanEntity.Characteristic) ||
					string.IsNullOrEmpty(parentCandidateEntityToValidate.GetString(WellKnownEntityAttributes.Characteristic.GroupType)))
				{
					return false;
				}

				return true;
			}
		}
		#endregion

		public static Guid? GetMeasurementValueCatalogUuid(this IInspectionPlanEntity entity)
		{
			string catalogUuid = entity?.GetString(WellKnownEntityAttributes.Characteristic.CatalogUuid);
			// A null entity, a missing attribute, or text that is not a GUID all give null.
			if (string.IsNullOrEmpty(catalogUuid) || !Guid.TryParse(catalogUuid, out Guid result))
			{
				return null;
			}

			return result;
		}
	}
}
