// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Collections.BidiDictionary (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>A one-to-one map that can be looked up from both sides; the left keys keep their order of insertion.</summary>
	public class BidiDictionary<TLeft, TRight> : IEnumerable<KeyValuePair<TLeft, TRight>>
	{
		private readonly Dictionary<TLeft, TRight> _LeftToRight;
		private readonly Dictionary<TRight, TLeft> _RightToLeft;
		private readonly List<TLeft> _LeftOrder;

		public BidiDictionary(int capacity = 0)
		{
			_LeftToRight = new Dictionary<TLeft, TRight>(capacity);
			_RightToLeft = new Dictionary<TRight, TLeft>(capacity);
			_LeftOrder = new List<TLeft>(capacity);
		}

		public int Count => _LeftToRight.Count;

		public IEnumerable<TLeft> LeftKeys => _LeftOrder;

		public TRight this[TLeft left]
		{
			get => _LeftToRight[left];
			set
			{
				if (_RightToLeft.TryGetValue(value, out var otherLeft) && !EqualityComparer<TLeft>.Default.Equals(otherLeft, left))
					throw new ArgumentException("The value is already mapped to another key.", nameof(value));

				if (_LeftToRight.TryGetValue(left, out var oldRight))
					_RightToLeft.Remove(oldRight);
				else
					_LeftOrder.Add(left);

				_LeftToRight[left] = value;
				_RightToLeft[value] = left;
			}
		}

		public void Add(TLeft left, TRight right)
		{
			if (_LeftToRight.ContainsKey(left) || _RightToLeft.ContainsKey(right))
				throw new ArgumentException("An entry with the same key already exists.");

			this[left] = right;
		}

		public bool TryGetValue(TLeft left, out TRight right) => _LeftToRight.TryGetValue(left, out right);

		public IEnumerator<KeyValuePair<TLeft, TRight>> GetEnumerator()
		{
			foreach (var left in _LeftOrder)
				yield return new KeyValuePair<TLeft, TRight>(left, _LeftToRight[left]);
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
