// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Collections sequence helpers (outside code), written from their callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items.ToList())
				action(item);
		}

		/// <summary>The items that are not null.</summary>
		public static IEnumerable<T> FilterNull<T>(this IEnumerable<T> items) where T : class => items.Where(item => item != null);

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

		/// <summary>The position of the first item that matches, or -1.</summary>
		public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
		{
			var index = 0;
			foreach (var item in items)
			{
				if (predicate(item))
					return index;

				index++;
			}

			return -1;
		}
	}
}
