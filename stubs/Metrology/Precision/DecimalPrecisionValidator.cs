// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Precision.DecimalPrecisionValidator (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Precision
{
	/// <summary>Checks numbers of decimal places.</summary>
	public static class DecimalPrecisionValidator
	{
		/// <summary>The most decimal places a double can show meaningfully.</summary>
		public const int MaxPrecision = 15;

		/// <summary>The precision, capped at <see cref="MaxPrecision"/>; null when it is missing or negative.</summary>
		public static int? ValidatePrecision(int? precision)
		{
			if (precision == null || precision < 0)
			{
				return null;
			}

			return precision > MaxPrecision ? MaxPrecision : precision;
		}
	}
}
