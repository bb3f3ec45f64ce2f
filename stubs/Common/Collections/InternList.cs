// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Collections.InternList (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Interns items by a key: an item whose key was interned before is replaced by the instance interned first,
	/// as long as that instance is still alive (the list holds its items weakly).
	/// </summary>
	public class InternList<TKey, TValue> where TValue : class
	{
		private readonly Dictionary<TKey, WeakReference<TValue>> _Items = new Dictionary<TKey, WeakReference<TValue>>();
		private readonly Func<TValue, TKey> _KeySelector;

		public InternList(Func<TValue, TKey> keySelector)
		{
			_KeySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
		}

		public TValue Intern(TValue item)
		{
			if (item == null)
				return null;

			var key = _KeySelector(item);
			lock (_Items)
			{
				if (_Items.TryGetValue(key, out var reference) && reference.TryGetTarget(out var existing))
					return existing;

				_Items[key] = new WeakReference<TValue>(item);
				return item;
			}
		}

		public IEnumerable<TValue> Intern(IEnumerable<TValue> items)
		{
			var result = new List<TValue>();
			foreach (var item in items)
				result.Add(Intern(item));

			return result;
		}
	}
}
