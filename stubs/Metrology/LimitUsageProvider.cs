// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.LimitUsageProvider (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
	using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
	using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

	/// <summary>
	/// Tells how much of a characteristic's limits a value uses: 0 at the reference point (see <see cref="ToleranceUsageMode"/>),
	/// 1 at the upper limit, -1 at the lower limit.
	/// </summary>
	public class LimitUsageProvider
	{
		private readonly LimitProvider _LimitProvider;
		private readonly ToleranceLimitsConfiguration _Configuration;

		public LimitUsageProvider(IAttributeValueProvider attributes, ToleranceLimitsConfiguration configuration)
		{
			_LimitProvider = new LimitProvider(attributes ?? throw new ArgumentNullException(nameof(attributes)));
			_Configuration = configuration ?? ToleranceLimitsConfiguration.Default;
		}

		/// <summary>The usage of the tolerance (the specification limits) by <paramref name="actual"/>.</summary>
		public double? GetLimitUsage(double actual)
		{
			return GetLimitUsage(actual, WellKnownToleranceLimits.SpecificationLimits);
		}

		/// <summary>The usage of the limits of the given kind by <paramref name="actual"/>.</summary>
		public double? GetLimitUsage(double? actual, WellKnownToleranceLimits limit)
		{
			if (actual == null)
			{
				return null;
			}

			var nominal = _LimitProvider.GetNominal();
			var limits = _LimitProvider.GetLimit(limit, _Configuration);
			var reference = LimitAlgorithms.GetReferencePoint(_Configuration.ToleranceUsageMode, _LimitProvider.GetTolerance(), nominal)
				?? LimitAlgorithms.GetReferencePoint(_Configuration.ToleranceUsageMode, limits, nominal);
			return reference == null || limits.IsUnbounded ? null : LimitAlgorithms.GetUsage(actual.Value, reference.Value, limits);
		}
	}
}
