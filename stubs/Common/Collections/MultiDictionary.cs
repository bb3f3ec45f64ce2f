// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Collections.MultiDictionary (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	using System.Collections.Generic;

	/// <summary>A dictionary that keeps a list of values per key; a key without values is removed.</summary>
	public class MultiDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, List<TValue>> _Entries;

		/// <param name="keyComparer">Compares the keys.</param>
		/// <param name="valueComparer">Compares values; the members here keep every value added, so it is not consulted.</param>
		public MultiDictionary(IEqualityComparer<TKey> keyComparer = null, IEqualityComparer<TValue> valueComparer = null)
		{
			_Entries = new Dictionary<TKey, List<TValue>>(keyComparer ?? EqualityComparer<TKey>.Default);
		}

		/// <summary>The number of keys.</summary>
		public int Count => _Entries.Count;

		public IEnumerable<TKey> Keys => _Entries.Keys;

		public IList<TValue> this[TKey key] => _Entries.TryGetValue(key, out var values) ? values : new List<TValue>();

		public void Add(TKey key, TValue value)
		{
			if (!_Entries.TryGetValue(key, out var values))
				_Entries[key] = values = new List<TValue>();

			values.Add(value);
		}

		public bool RemoveAll(TKey key) => _Entries.Remove(key);

		public bool TryGetValue(TKey key, out IList<TValue> values)
		{
			var found = _Entries.TryGetValue(key, out var list);
			values = list;
			return found;
		}
	}
}
