// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;
	using System.Globalization;
	using System.Xml;

	/// <summary>
	/// An attribute of an entity: its key and its value as the server's string, and, if it was made from a typed
	/// value, that value as <see cref="RawValue"/>.
	/// </summary>
	[Serializable]
	public sealed class Attribute : IEquatable<Attribute>
	{
		public Attribute(ushort key, string value)
		{
			Key = key;
			Value = value;
		}

		/// <summary>Creates an attribute from a typed value (string, number, date or catalogue entry).</summary>
		public Attribute(ushort key, object rawValue)
		{
			Key = key;
			RawValue = rawValue;
			Value = ToValueString(rawValue);
		}

		public ushort Key { get; }

		/// <summary>The value in the server's string form.</summary>
		public string Value { get; }

		/// <summary>The typed value the attribute was made from; null if it was made from a string.</summary>
		public object RawValue { get; }

		public bool IsNull()
		{
			return RawValue == null && string.IsNullOrEmpty(Value);
		}

		/// <summary>Gets the value as <typeparamref name="T"/>: the raw value if it has that type, else the string parsed invariantly.</summary>
		public bool TryGetRawValue<T>(out T value)
		{
			value = default(T);
			if (RawValue is T raw)
			{
				value = raw;
				return true;
			}

			if (IsNull())
				return false;

			object parsed = null;
			var text = Value;
			if (RawValue is CatalogEntry entry && typeof(T) != typeof(string))
				text = entry.Key.ToString(CultureInfo.InvariantCulture);

			if (typeof(T) == typeof(string))
				parsed = text;
			else if (typeof(T) == typeof(short) && short.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var s))
				parsed = s;
			else if (typeof(T) == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
				parsed = i;
			else if (typeof(T) == typeof(double) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
				parsed = d;
			else if (typeof(T) == typeof(DateTime))
			{
				try
				{
					parsed = XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
				}
				catch (FormatException)
				{
				}
			}

			if (parsed == null)
				return false;
			value = (T)parsed;
			return true;
		}

		/// <summary>The server's string form of a typed value: invariant numbers, round-trip dates, a catalogue entry's key.</summary>
		private static string ToValueString(object value)
		{
			switch (value)
			{
				case null:
					return null;
				case string text:
					return text;
				case DateTime date:
					return XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind);
				case CatalogEntry entry:
					return entry.Key.ToString(CultureInfo.InvariantCulture);
				case double number:
					return number.ToString("R", CultureInfo.InvariantCulture);
				case IFormattable formattable:
					return formattable.ToString(null, CultureInfo.InvariantCulture);
				default:
					return value.ToString();
			}
		}

		public bool Equals(Attribute other)
		{
			return !ReferenceEquals(other, null) && Key == other.Key && string.Equals(Value, other.Value, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Attribute);
		}

		public override int GetHashCode()
		{
			return (Key * 397) ^ (Value != null ? StringComparer.Ordinal.GetHashCode(Value) : 0);
		}

		public override string ToString()
		{
			return $"{Key}: {Value}";
		}
	}
}
