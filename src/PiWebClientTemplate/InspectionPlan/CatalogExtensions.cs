/*
 * Picks a color index for a catalog entry: its own attribute 2902 value when usable, otherwise a
 * number derived from the entry key that does not clash with indices other entries already use.
 */
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public static class CatalogExtensions
	{
		#region methods

		public static int? GetColorIndexForEntry(this Catalog catalog, short key)
		{
			if (catalog == null || key < 0)
			{
				return null;
			}

			var entry = catalog[key];

			if (entry == null)
			{
				return null;
			}

			// When the catalog does not use attribute 2902, the key itself is the index.
			if (!catalog.ValidAttributes.Contains((ushort)2902))
			{
				return key;
			}

			var colorIndex = entry.GetColorIndex();
			if (colorIndex != null)
			{
				return colorIndex;
			}

			var colorIndices = catalog.CatalogEntries.Select(CatalogEntryExtensions.GetColorIndex).ToList();
			// The key is used if no entry claims it as a color index.
			if (!colorIndices.Contains(entry.Key))
			{
				return entry.Key;
			}

			var usedColorIndices = new System.Collections.Generic.HashSet<int>(colorIndices.Where(v => v.HasValue).Select(v => v.Value));
			// entryIndex is the position IndexOf reports for the key within the used indices in
			// ascending order.
			var entryIndex = usedColorIndices.OrderBy(x => x).IndexOf(e => e == entry.Key);

			// Starting just above the largest key, the loop skips entryIndex free values and
			// returns the next free one. For example, with entryIndex 1, a largest key of 2 and
			// used indices {0, 1}, 3 is skipped and 4 is returned.
			var nextFreeIndex = catalog.CatalogEntries.Max(x => x.Key) + 1;
			while (true)
			{
				if (!usedColorIndices.Contains(nextFreeIndex))
				{
					if (entryIndex == 0)
					{
						return nextFreeIndex;
					}

					entryIndex--;
				}

				nextFreeIndex++;
			}
		}

		#endregion
	}
}
