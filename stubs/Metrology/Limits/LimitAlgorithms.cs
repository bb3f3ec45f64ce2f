// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Limits.LimitAlgorithms (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

	/// <summary>Computes limits from tolerances.</summary>
	public static class LimitAlgorithms
	{
		/// <summary>
		/// Limits at the share <paramref name="limitUsage"/> (1 = all) of each side of the tolerance from the reference point of <paramref name="mode"/>;
		/// a side with a natural boundary or no tolerance keeps <paramref name="configuredLimits"/>' side.
		/// </summary>
		public static Tolerance CalculateAutoLimit(ToleranceUsageMode mode, double limitUsage, Tolerance configuredLimits, Tolerance tolerance, double? nominal, bool naturalLowerBorder, bool naturalUpperBorder)
		{
			configuredLimits = configuredLimits ?? Tolerance.Unbounded;
			var reference = GetReferencePoint(mode, tolerance, nominal);
			if (reference == null)
			{
				return configuredLimits;
			}

			var lower = !naturalLowerBorder && tolerance.LowerTol != null ? reference + limitUsage * (tolerance.LowerTol - reference) : configuredLimits.LowerTol;
			var upper = !naturalUpperBorder && tolerance.UpperTol != null ? reference + limitUsage * (tolerance.UpperTol - reference) : configuredLimits.UpperTol;
			return new Tolerance(lower, upper);
		}

		/// <summary>With <paramref name="autoLimit"/> the calculated limits where given (not on a natural boundary's side), else the configured ones.</summary>
		public static Tolerance GetControlChartInterval(bool autoLimit, Tolerance configuration, Tolerance calculationResult, bool naturalLowerBorder, bool naturalUpperBorder)
		{
			configuration = configuration ?? Tolerance.Unbounded;
			if (!autoLimit || calculationResult == null)
			{
				return configuration;
			}

			var lower = naturalLowerBorder ? configuration.LowerTol : calculationResult.LowerTol ?? configuration.LowerTol;
			var upper = naturalUpperBorder ? configuration.UpperTol : calculationResult.UpperTol ?? configuration.UpperTol;
			return new Tolerance(lower, upper);
		}

		/// <summary>The point usage is measured from: the nominal value of a one-sided tolerance, else the middle or (by mode) the nominal value within the tolerance.</summary>
		internal static double? GetReferencePoint(ToleranceUsageMode mode, Tolerance tolerance, double? nominal)
		{
			if (tolerance == null || tolerance.IsUnbounded)
			{
				return null;
			}

			if (tolerance.LowerTol == null || tolerance.UpperTol == null)
			{
				return nominal;
			}

			var middle = (tolerance.LowerTol.Value + tolerance.UpperTol.Value) / 2;
			if (mode == ToleranceUsageMode.RelativeToNominal && nominal != null && nominal >= tolerance.LowerTol && nominal <= tolerance.UpperTol)
			{
				return nominal;
			}

			return middle;
		}

		/// <summary>The share of the limits <paramref name="actual"/> uses from <paramref name="reference"/>: 1 at the upper, -1 at the lower; null without limit.</summary>
		internal static double? GetUsage(double actual, double reference, Tolerance limits)
		{
			if (actual == reference)
			{
				return 0;
			}

			if (actual > reference)
			{
				return limits.UpperTol != null && limits.UpperTol != reference ? (actual - reference) / (limits.UpperTol - reference) : null;
			}

			return limits.LowerTol != null && limits.LowerTol != reference ? (actual - reference) / (reference - limits.LowerTol) : null;
		}
	}
}
