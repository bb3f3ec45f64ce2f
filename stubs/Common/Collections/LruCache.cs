// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Collections.LruCache (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A cache that keeps the most recently used entries: when it holds more than <c>maxCapacity</c> entries,
	/// the least recently used ones are dropped until <c>capacity</c> remain.
	/// </summary>
	public class LruCache<TKey, TValue>
	{
		private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _Entries;
		private readonly LinkedList<KeyValuePair<TKey, TValue>> _Order = new LinkedList<KeyValuePair<TKey, TValue>>();
		private readonly int _Capacity;
		private readonly int _MaxCapacity;
		private readonly object _Lock;

		public LruCache(int capacity, int maxCapacity, bool threadSafe = false)
		{
			if (capacity <= 0 || maxCapacity < capacity)
				throw new ArgumentOutOfRangeException(nameof(capacity));

			_Capacity = capacity;
			_MaxCapacity = maxCapacity;
			_Entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(maxCapacity + 1);
			_Lock = threadSafe ? new object() : null;
		}

		public int Count => _Entries.Count;

		/// <summary>Looks the key up; a hit makes the entry the most recently used one.</summary>
		public bool TryGetValue(TKey key, ref TValue value)
		{
			lock (_Lock ?? _Order)
			{
				if (!_Entries.TryGetValue(key, out var node))
					return false;

				_Order.Remove(node);
				_Order.AddFirst(node);
				value = node.Value.Value;
				return true;
			}
		}

		/// <summary>Adds or replaces the entry and evicts the least recently used entries when the cache is full.</summary>
		public void Add(TKey key, TValue value)
		{
			lock (_Lock ?? _Order)
			{
				if (_Entries.TryGetValue(key, out var existing))
					_Order.Remove(existing);

				_Entries[key] = _Order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
				if (_Entries.Count <= _MaxCapacity)
					return;

				while (_Entries.Count > _Capacity)
				{
					var last = _Order.Last;
					_Order.RemoveLast();
					_Entries.Remove(last.Value.Key);
				}
			}
		}
	}
}
