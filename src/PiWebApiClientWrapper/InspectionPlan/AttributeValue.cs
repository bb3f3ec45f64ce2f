/*
 * An immutable key and value pair with value equality, plus a comparer that orders by key alone.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	[Serializable]
	[DebuggerDisplay("{Key} - {Value}")]
	public struct AttributeValue
	{
		public AttributeValue(ushort key, object value)
			: this()
		{
			Key = key;
			Value = value;
		}

		public ushort Key { get; }

		public object Value { get; }


		public static bool operator ==(AttributeValue a, AttributeValue b)
		{
			return Equals(a, b);
		}

		public static bool operator !=(AttributeValue a, AttributeValue b)
		{
			return !Equals(a, b);
		}

		public override int GetHashCode()
		{
			if (Value != null)
			{
				// Combines the value hash with the key by XOR; a null value hashes to the key
				// alone.
				return Value.GetHashCode() ^ Key;
			}

			return Key;
		}

		public override bool Equals(object obj)
		{
			return (obj is AttributeValue) && Equals(this, (AttributeValue)obj);
		}

		public bool Equals(AttributeValue other)
		{
			return Equals(this, other);
		}

		private static bool Equals(AttributeValue a, AttributeValue b)
		{
			// Values are compared with object.Equals on the boxed objects, so int 1 and double 1.0
			// are not equal.
			return Equals(a.Key, b.Key) && Equals(a.Value, b.Value);
		}

		public override string ToString()
		{
			// Shows only the value; a null value yields an empty string.
			return Convert.ToString(Value);
		}
	}

	/// <summary>
	/// Orders by Key only, so pairs with equal keys and different values compare as 0.
	/// </summary>
	public class AttributeValueComparer : IComparer<AttributeValue>
	{
		private AttributeValueComparer() { }

		public int Compare(AttributeValue x, AttributeValue y)
		{
			return x.Key.CompareTo(y.Key);
		}

		/// <summary>
		/// Shared single instance; the private constructor allows no others.
		/// </summary>
		public static readonly AttributeValueComparer Default = new AttributeValueComparer();
	}
}
