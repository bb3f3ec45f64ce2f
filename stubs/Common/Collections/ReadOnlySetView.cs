// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Collections.ReadOnlySetView (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>A read-only view over a live set: changes of the set show through, the view cannot change it.</summary>
	public class ReadOnlySetView<T> : IReadOnlyCollection<T>
	{
		private readonly ISet<T> _Set;

		public ReadOnlySetView(ISet<T> set)
		{
			_Set = set ?? throw new ArgumentNullException(nameof(set));
		}

		public int Count => _Set.Count;

		public IEnumerator<T> GetEnumerator() => _Set.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
