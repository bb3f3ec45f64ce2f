// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.DateTime.DateTimeRelative (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.DateTime
{
	using System.Globalization;

	public enum DateTimeRelativeUnit
	{
		Minutes,
		Hours,
		Days,
		Weeks,
		Months,
		Years
	}

	/// <summary>A point in time relative to now, e.g. "-3 Days".</summary>
	public struct DateTimeRelative
	{
		public DateTimeRelative(int amount, DateTimeRelativeUnit unit)
		{
			Amount = amount;
			Unit = unit;
		}

		public int Amount { get; }

		public DateTimeRelativeUnit Unit { get; }

		public override string ToString() => Amount.ToString("+0;-0;0", CultureInfo.InvariantCulture) + " " + Unit;
	}
}
