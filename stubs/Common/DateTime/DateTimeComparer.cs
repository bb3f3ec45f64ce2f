// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.DateTime.DateTimeComparer (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.DateTime
{
	using System;

	/// <summary>
	/// Compares points in time as a server stores them: in UTC (a time of unspecified kind counts as UTC)
	/// and to the millisecond.
	/// </summary>
	public static class DateTimeComparer
	{
		public static int Comparison(System.DateTime x, System.DateTime y)
		{
			return Normalize(x).CompareTo(Normalize(y));
		}

		private static long Normalize(System.DateTime value)
		{
			var utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
			return utc.Ticks / TimeSpan.TicksPerMillisecond;
		}
	}
}
