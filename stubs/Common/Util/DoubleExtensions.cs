// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Util double comparisons (outside code), written from their callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	using System;

	/// <summary>Compares doubles within a tolerance; a null never compares as equal, greater or less to a value.</summary>
	public static class DoubleExtensions
	{
		public const double DefaultTolerance = 1e-12;

		public static bool IsEqualTo(this double value, double other, double tolerance = DefaultTolerance)
		{
			return value.Equals(other) || Math.Abs(value - other) <= tolerance;
		}

		public static bool IsEqualTo(this double? value, double? other, double tolerance = DefaultTolerance)
		{
			if (value == null || other == null)
				return value == null && other == null;

			return value.Value.IsEqualTo(other.Value, tolerance);
		}

		public static bool IsGreaterThan(this double value, double other, double tolerance = DefaultTolerance)
		{
			return value > other + tolerance;
		}

		public static bool IsGreaterThan(this double? value, double? other, double tolerance = DefaultTolerance)
		{
			return value != null && other != null && value.Value.IsGreaterThan(other.Value, tolerance);
		}

		public static bool IsLessThan(this double? value, double? other, double tolerance = DefaultTolerance)
		{
			return value != null && other != null && value.Value < other.Value - tolerance;
		}

		public static bool IsLessThanOrEqualTo(this double value, double other, double tolerance = DefaultTolerance)
		{
			return value <= other + tolerance;
		}
	}
}
