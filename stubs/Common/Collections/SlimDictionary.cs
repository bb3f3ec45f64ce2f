// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Collections.SlimDictionary (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	using System.Collections.Generic;

	/// <summary>A dictionary for few entries (the children of one item); it behaves as <see cref="Dictionary{TKey,TValue}"/>.</summary>
	public class SlimDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public SlimDictionary(IEqualityComparer<TKey> comparer) : base(1, comparer)
		{
		}
	}
}
