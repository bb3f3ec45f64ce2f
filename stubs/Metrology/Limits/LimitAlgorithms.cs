// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Limits.LimitAlgorithms (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

	/// <summary>Computes limits from tolerances.</summary>
	public static class LimitAlgorithms
	{
		/// <summary>
		/// Limits that take the share <paramref name="limitUsage"/> (1 = the whole) of each side of the tolerance, measured from the
		/// reference point of <paramref name="mode"/>. A side with a natural boundary, without tolerance or without reference point
		/// keeps the side of <paramref name="configuredLimits"/>.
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

		/// <summary>
		/// The interval of a control chart: with <paramref name="autoLimit"/> the calculated limits where there are some (not on a side
		/// with a natural boundary), else the configured ones.
		/// </summary>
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

		/// <summary>
		/// The point tolerance usage is measured from: the middle of a two-sided tolerance, or (mode <see cref="ToleranceUsageMode.RelativeToNominal"/>,
		/// and always for a one-sided tolerance) the nominal value when it lies within the tolerance.
		/// </summary>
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

		/// <summary>
		/// The share of the limits that <paramref name="actual"/> uses from <paramref name="reference"/>: 1 at the upper limit,
		/// -1 at the lower one; null when the side has no limit.
		/// </summary>
		internal static double? GetUsage(double actual, double reference, Tolerance limits)
		{
			if (actual >= reference)
			{
				if (actual == reference)
				{
					return 0;
				}

				return limits.UpperTol != null && limits.UpperTol != reference ? (actual - reference) / (limits.UpperTol - reference) : null;
			}

			return limits.LowerTol != null && limits.LowerTol != reference ? (actual - reference) / (reference - limits.LowerTol) : null;
		}
	}
}
