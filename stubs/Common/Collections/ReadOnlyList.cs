// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Collections.ReadOnlyList (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>A read-only view over a live list.</summary>
	public class ReadOnlyList<T> : IReadOnlyList<T>
	{
		private readonly IList<T> _List;

		public ReadOnlyList(IList<T> list)
		{
			_List = list ?? throw new ArgumentNullException(nameof(list));
		}

		/// <summary>Returns the sequence as a read-only list, wrapping it without a copy when it already is a list.</summary>
		public static IReadOnlyList<T> Adapter(IEnumerable<T> items)
		{
			switch (items)
			{
				case null:
					return new ReadOnlyList<T>(new T[0]);
				case IReadOnlyList<T> readOnlyList:
					return readOnlyList;
				case IList<T> list:
					return new ReadOnlyList<T>(list);
				default:
					return new ReadOnlyList<T>(items.ToArray());
			}
		}

		public int Count => _List.Count;

		public T this[int index] => _List[index];

		public IEnumerator<T> GetEnumerator() => _List.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
