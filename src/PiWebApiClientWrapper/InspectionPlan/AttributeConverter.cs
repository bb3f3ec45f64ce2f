/*
 * Converts values into PiWeb attributes whose values are stored as invariant-culture strings.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Xml;
	using Api.DataService.Rest;
	using Attribute = Api.DataService.Rest.Attribute;

	public static class AttributeConverter
	{
		public static Attribute Convert(object value, ushort key)
		{
			// A null value gives no attribute at all, rather than an attribute holding an empty
			// value.
			if (value == null) return null;
			return new Attribute(key, ConvertValueToString(value));
		}

		public static Attribute[] Convert(AttributeValue[] values)
		{
			var attributes = new List<Attribute>(values.Length);
			foreach (var value in values)
			{
				// Entries with null values are skipped, so the result can be shorter than the
				// input.
				if (value.Value != null)
				{
					attributes.Add(new Attribute(value.Key, ConvertValueToString(value.Value)));
				}
			}
			return attributes.ToArray();
		}

		public static string ConvertValueToString(object value)
		{
			if (value == null || System.Convert.IsDBNull(value)) return null;

			// Catalog entries are stored as their numeric key only.
			if (value is CatalogEntryDescription catalogEntryDescription)
				return catalogEntryDescription.Entry.Key.ToString(CultureInfo.InvariantCulture);

			if (value is CatalogEntry catalogEntry)
				return catalogEntry.Key.ToString(CultureInfo.InvariantCulture);

			if (value is string stringVal)
				return stringVal;

			// Round-trip ISO 8601 form keeps the DateTime kind, such as a trailing Z for UTC.
			if (value is DateTime dateTimeVal)
				return XmlConvert.ToString(dateTimeVal, XmlDateTimeSerializationMode.RoundtripKind);

			// Any other value goes through double with G17, so 0.1 becomes "0.10000000000000001".
			// Values that cannot convert to double throw.
			return System.Convert.ToDouble(value).ToString("G17", CultureInfo.InvariantCulture);
		}
	}
}
