// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Strings.StringLogicalComparer (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	using System;
	using System.Collections.Generic;

	/// <summary>Compares strings as people read them: runs of digits by their number ("2" before "10"), the rest ignoring case.</summary>
	public sealed class StringLogicalComparer : IComparer<string>
	{
		public static readonly StringLogicalComparer Default = new StringLogicalComparer();

		public int Compare(string x, string y)
		{
			if (ReferenceEquals(x, y))
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;

			int i = 0, j = 0;
			while (i < x.Length && j < y.Length)
			{
				if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
				{
					var startX = i;
					var startY = j;
					while (i < x.Length && char.IsDigit(x[i]))
						i++;
					while (j < y.Length && char.IsDigit(y[j]))
						j++;

					var numberX = x.Substring(startX, i - startX).TrimStart('0');
					var numberY = y.Substring(startY, j - startY).TrimStart('0');
					var result = numberX.Length != numberY.Length
						? numberX.Length.CompareTo(numberY.Length)
						: string.CompareOrdinal(numberX, numberY);
					if (result != 0)
						return result;
				}
				else
				{
					var result = string.Compare(x, i, y, j, 1, StringComparison.CurrentCultureIgnoreCase);
					if (result != 0)
						return result;

					i++;
					j++;
				}
			}

			var lengthResult = (x.Length - i).CompareTo(y.Length - j);
			return lengthResult != 0 ? lengthResult : string.Compare(x, y, StringComparison.Ordinal);
		}
	}
}
