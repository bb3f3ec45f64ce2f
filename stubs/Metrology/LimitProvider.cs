// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.LimitProvider (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology
{
	using System;
	using System.Globalization;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
	using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
	using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

	/// <summary>Reads the tolerance and the limits of a characteristic from its attributes.</summary>
	public class LimitProvider
	{
		private const ushort NominalKey = WellKnownEntityAttributes.Characteristic.Nominal;
		private const ushort LowerSpecificationLimitKey = WellKnownEntityAttributes.Characteristic.LowerSpecificationLimit;
		private const ushort UpperSpecificationLimitKey = WellKnownEntityAttributes.Characteristic.UpperSpecificationLimit;
		private const ushort LowerToleranceKey = WellKnownEntityAttributes.Characteristic.LowerTolerance;
		private const ushort UpperToleranceKey = WellKnownEntityAttributes.Characteristic.UpperTolerance;

		/// <summary>The attributes that tell the kind of the lower and upper boundary (chosen for this stand-in, free in <see cref="WellKnownEntityAttributes"/>).</summary>
		public const ushort LowerBoundaryTypeKey = 2124;
		public const ushort UpperBoundaryTypeKey = 2125;

		/// <summary>The value (or catalogue entry key) of a boundary type attribute that marks a natural boundary.</summary>
		public const int NaturalBoundary = 2;

		private readonly IAttributeValueProvider _Attributes;

		public LimitProvider(IAttributeValueProvider attributes)
		{
			_Attributes = attributes ?? throw new ArgumentNullException(nameof(attributes));
		}

		internal double? GetNominal()
		{
			return GetNumber(NominalKey);
		}

		public bool IsLowerBoundaryNatural()
		{
			return IsNatural(LowerBoundaryTypeKey);
		}

		public bool IsUpperBoundaryNatural()
		{
			return IsNatural(UpperBoundaryTypeKey);
		}

		/// <summary>
		/// The specification limits: a side's limit attribute, else the nominal value plus that side's tolerance attribute.
		/// </summary>
		public Tolerance GetTolerance()
		{
			var nominal = GetNominal();
			var lower = GetNumber(LowerSpecificationLimitKey) ?? nominal + GetNumber(LowerToleranceKey);
			var upper = GetNumber(UpperSpecificationLimitKey) ?? nominal + GetNumber(UpperToleranceKey);
			return new Tolerance(lower, upper);
		}

		/// <summary>The limits of the given kind as <paramref name="config"/> defines them.</summary>
		public Tolerance GetLimit(WellKnownToleranceLimits limit, ToleranceLimitsConfiguration config)
		{
			config = config ?? ToleranceLimitsConfiguration.Default;
			var limits = config.GetLimits(limit);
			return limits == null ? GetTolerance() : GetLimit(limits, config.ToleranceUsageMode);
		}

		/// <summary>
		/// Automatic limits: the configured share of the tolerance; else the limits stored in the attributes that <paramref name="limit"/> names.
		/// </summary>
		public Tolerance GetLimit(ToleranceLimits limit, ToleranceUsageMode toleranceUsageMode)
		{
			if (limit == null)
			{
				return GetTolerance();
			}

			var configured = new Tolerance(
				limit.LowerLimitKey != null ? GetNumber(limit.LowerLimitKey.Value) : null,
				limit.UpperLimitKey != null ? GetNumber(limit.UpperLimitKey.Value) : null);
			if (!limit.AutoLimit)
			{
				return configured;
			}

			return LimitAlgorithms.CalculateAutoLimit(toleranceUsageMode, limit.AutoLimitToleranceUsage / 100.0, configured, GetTolerance(), GetNominal(), IsLowerBoundaryNatural(), IsUpperBoundaryNatural());
		}

		private bool IsNatural(ushort key)
		{
			var value = _Attributes.GetAttributeValue(key);
			if (value is CatalogEntry entry)
			{
				return entry.Key == NaturalBoundary;
			}

			return ToNumber(value) == NaturalBoundary;
		}

		private double? GetNumber(ushort key)
		{
			return ToNumber(_Attributes.GetAttributeValue(key));
		}

		internal static double? ToNumber(object value)
		{
			switch (value)
			{
				case null:
					return null;
				case double d:
					return double.IsNaN(d) ? (double?)null : d;
				case string s:
					return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : (double?)null;
				case IConvertible convertible when !(value is DateTime) && !(value is bool):
					return convertible.ToDouble(CultureInfo.InvariantCulture);
				default:
					return null;
			}
		}
	}
}
