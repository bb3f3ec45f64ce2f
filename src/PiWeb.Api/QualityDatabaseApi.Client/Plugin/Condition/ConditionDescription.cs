/*
 * Describes one search condition as an operation plus a value string that can list several
 * entries, split on ';' with '"' as the mask character, and a special operation that, when set,
 * overrides both. The value can be turned into display text for its field type, into a query
 * parameter string, or rewritten for older formats. Equality and hashing treat conditions with the
 * same special operation as equal regardless of the stored operation and value. Subclasses supply
 * the field type, search key and definition check, and may change how each entry is displayed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public abstract class ConditionDescription : IRaiseChangedExplicitly, IEquatable<ConditionDescription>
	{
		#region nested

		/// <summary>
		/// Passed to Mask and SplitExt together with the separator so that an entry containing ';'
		/// is kept whole when the value is split.
		/// </summary>
		public const char ValueMaskChar = '"';
		public const char ValueSeparatorChar = ';';
		/// <summary>
		/// Used when rebuilding a value list; the space after ';' is part of the written form, so
		/// ToString(IEnumerable) and ConvertValue both produce text like "a; b".
		/// </summary>
		public const string ValueSeparatorString = "; ";

		#endregion

		#region fields

		private Operation _Operation;
		/// <summary>
		/// Stored value; it is read through Value, which hides it while a special operation is set.
		/// </summary>
		private string _Value;

		#endregion

		#region properties

		public abstract FieldType FieldType { get; }
		public abstract string SearchKey { get; }

		#endregion

		#region methods

		public abstract bool HasDefinition();

		#endregion

		#region constructor

		protected ConditionDescription() { }

		protected ConditionDescription(Operation operation, string value)
		{
			Operation = operation;
			_Value = value;
		}

		protected ConditionDescription(SpecialOperation operation)
		{
			SpecialOperation = operation;
		}

		#endregion

		#region API methods

		[XmlAttribute("SpecialOperation")]
		public SpecialOperation SpecialOperation { get; set; }

		[XmlAttribute("Operation")]
		public Operation Operation
		{
			// A special operation forces a fixed operation: DisplayAll reads as NotEquals, any
			// other non-None special operation reads as Equals, and the stored operation is
			// returned only for None.
			get
			{
				switch (SpecialOperation)
				{
					case SpecialOperation.None:
						return _Operation;
					case SpecialOperation.DisplayAll:
						return Operation.NotEquals;
					default:
						return Operation.Equals;
				}
			}
			set => _Operation = value;
		}

		[XmlAttribute("Value")]
		public string Value
		{
			// Returns "" while a special operation is set, so code that splits or queries the
			// value sees no entries; the stored value is kept and reappears once SpecialOperation
			// is None again.
			get => SpecialOperation != SpecialOperation.None ? "" : _Value;
			set => _Value = value;
		}

		public bool IsValid()
		{
			// Valid means a non-empty value or any special operation; a whitespace-only value also
			// passes.
			return !string.IsNullOrEmpty(Value) || SpecialOperation != SpecialOperation.None;
		}

		public static string ToString(DateTime dateTime)
		{
			return XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.RoundtripKind);
		}

		public static string ToString(DateTimeRelative dateTimeRelative)
		{
			return dateTimeRelative.ToString();
		}

		public static string ToString(IEnumerable<string> valueList)
		{
			// Entries are masked with the same characters SplitConditionValueString uses; a null
			// list yields an empty string instead of throwing.
			var escapedStrings = valueList?.Select(value => value.Mask(ValueMaskChar, ValueSeparatorChar));
			return string.Join(ValueSeparatorString, escapedStrings ?? new string[0]);
		}

		public string ValueToString(CatalogCollection catalogs, AttributeDefinition[] catalogAttributes)
		{
			// Null values and special operations both display as empty text.
			if (Value == null || SpecialOperation != SpecialOperation.None) return "";

			// An empty or whitespace-only value is shown masked instead of being split.
			if (string.IsNullOrEmpty(Value) || string.IsNullOrWhiteSpace(Value)) return Value.Mask(ValueMaskChar);


			var valueListBuilder = new StringBuilder();
			// A parse error from GetConditionValues is swallowed; with nothing appended, the check
			// below shows the raw Value instead.
			try
			{
				foreach (var valuePart in GetConditionValues())
				{
					if (valueListBuilder.Length > 0)
					{
						valueListBuilder.Append(ValueSeparatorString);
					}

					var conditionValueAsString = GetConditionValueAsDisplayString(valuePart, catalogs, catalogAttributes);
					valueListBuilder.Append(conditionValueAsString.Mask(ValueMaskChar, ValueSeparatorChar));
				}
			}
			catch {}

			if (valueListBuilder.Length == 0)
			{
				valueListBuilder.Append(Value);
			}

			return valueListBuilder.ToString();
		}

		protected virtual string GetConditionValueAsDisplayString(string part, CatalogCollection catalogs,
			AttributeDefinition[] catalogAttributes)
		{
			var result = part;
			try
			{
				// Entries are stored in XML invariant form and shown in the current culture; e.g.
				// the Float entry "1.5" becomes "1,5" under a culture with a decimal comma. A
				// parse failure leaves the entry unchanged, and other field types pass through as
				// they are.
				switch (FieldType)
				{
					case FieldType.DateTime:
						result = XmlConvert.ToDateTime(part, XmlDateTimeSerializationMode.RoundtripKind)
							.ToString(CultureInfo.CurrentCulture);
						break;
					case FieldType.Float:
						result = XmlConvert.ToDouble(part).ToString(CultureInfo.CurrentCulture);
						break;
					case FieldType.Int:
						result = XmlConvert.ToInt32(part).ToString();
						break;
				}
			}
			catch {}

			return result;
		}

		public string[] GetConditionValues()
		{
			var splitResult = SplitConditionValueString(Value);
			// Unlike GetValidConditionValues, a split error throws ArgumentException naming the
			// value, with the split error as its inner exception.
			if (splitResult.Error != null)
			{
				throw new ArgumentException(string.Format("Error parsing condition values from '{0}'.", Value), splitResult.Error);
			}

			return splitResult.Strings ?? new string[0];
		}

		public string[] GetValidConditionValues()
		{
			// Ignores any split error and returns whatever strings the split produced, or an empty
			// array.
			return SplitConditionValueString(Value).Strings ?? new string[0];
		}

		public static StringListTools.SplitResult SplitConditionValueString(string value)
		{
			// A null value is split as an empty string.
			return StringListTools.SplitExt(value ?? string.Empty, ValueSeparatorChar, ValueMaskChar);
		}

		public string[] GetSearchPartsForDisplay(CatalogCollection catalogs, AttributeDefinition[] catalogAttributes)
		{
			return GetValidConditionValues().Select(s => GetConditionValueAsDisplayString(s, catalogs, catalogAttributes)).ToArray();
		}

		public string GetValue2QdbQuery(bool escapeSpecialCharacters)
		{
			var parameters = new StringBuilder();
			var conditionParts = GetConditionValues();
			// With no entries there is no parameter, so null is returned rather than an empty
			// string.
			if (conditionParts.Length == 0) return null;

			// Several entries are joined by StringListTools.Join with ',' as separator and '\'' as
			// mask; a single entry is used verbatim.
			if (conditionParts.Length > 1)
			{
				parameters.Append(StringListTools.Join(conditionParts.ToList(), ',', '\''));
			}
			else
			{
				parameters.Append(conditionParts[0]);
			}

			// For Like, user wildcards map to SQL-style ones: '*' to '%' and '?' to '_'. Literal
			// '_' and '%' are escaped first when requested, because escaping afterwards would also
			// escape the translated wildcards; e.g. "A_1*" becomes "A\_1%".
			if (Operation == Operation.Like)
			{
				if (escapeSpecialCharacters)
				{
					parameters.Replace("_", "\\_").Replace("%", "\\%");
				}

				parameters.Replace('*', '%').Replace('?', '_');
			}

			return parameters.ToString();
		}

		#endregion
		
		public override bool Equals(object obj)
		{
			return Equals(obj as ConditionDescription);
		}

		public override int GetHashCode()
		{
			// Consistent with Equals: a special-operation condition reports a fixed Operation and
			// an empty Value, and null and empty values both hash as "".
			return Operation.GetHashCode() ^ (Value ?? "").GetHashCode();
		}

		public static bool operator ==(ConditionDescription value1, ConditionDescription value2)
		{
			// Casting to object compares references without recursing into this operator.
			if ((object)value1 != null)
			{
				return value1.Equals(value2);
			}

			return (object)value2 == null;
		}

		public static bool operator !=(ConditionDescription value1, ConditionDescription value2)
		{
			return !(value1 == value2);
		}

		public static void ConvertWildcards(ConditionDescription condition)
		{
			// Reverses the wildcard translation in GetValue2QdbQuery: stored '%' and '_' become
			// '*' and '?' for plain Like conditions only.
			if (condition != null && condition.SpecialOperation == SpecialOperation.None && condition.Operation == Operation.Like)
			{
				condition.Value = condition.Value?.Replace('%', '*').Replace('_', '?');
			}
		}

		/// <summary>
		/// Conditions saved by versions below this one get their numeric values rewritten by
		/// ConvertValue.
		/// </summary>
		private static readonly System.Version Version_5_6_1 = new System.Version(5, 6, 1);

		public static ConditionDescription ConvertTo56(ConditionDescription condition, System.Version version)
		{
			if (version < Version_5_6_1)
			{
				ConvertValue(condition);
			}

			return condition;
		}

		public static void ConvertValue(ConditionDescription condition)
		{
			// Only Float and Int values are rewritten: each entry is parsed in the current culture
			// and written back in invariant form, e.g. "1,5" under a decimal-comma culture becomes
			// "1.5". Unparseable entries stay as they are, and if the split yields no strings,
			// Value becomes empty.
			if (condition != null && (condition.FieldType == FieldType.Float || condition.FieldType == FieldType.Int))
			{
				var newValueBuilder = new StringBuilder();
				foreach (var valuePart in condition.GetValidConditionValues())
				{
					if (newValueBuilder.Length > 0)
						newValueBuilder.Append(ValueSeparatorString);

					switch (condition.FieldType)
					{
						case FieldType.Float:
							if (double.TryParse(valuePart, NumberStyles.Float, CultureInfo.CurrentCulture, out var valueDouble))
							{
								newValueBuilder.Append(valueDouble.ToString(CultureInfo.InvariantCulture));
							}
							else
								newValueBuilder.Append(valuePart);
							break;
						case FieldType.Int:
							if (int.TryParse(valuePart, NumberStyles.Integer, CultureInfo.CurrentCulture, out var valueInt))
							{
								newValueBuilder.Append(valueInt.ToString(CultureInfo.InvariantCulture));
							}
							else
								newValueBuilder.Append(valuePart);
							break;
					}
				}

				condition.Value = newValueBuilder.ToString();
			}
		}

		#region IEquatable<ConditionDescription> Members
		public bool Equals(ConditionDescription other)
		{
			if ((object)other == null)
				return false;

			if ((object)this == (object)other)
				return true;

			if (SpecialOperation != other.SpecialOperation)
				return false;

			// && binds tighter than ||: conditions with the same special operation are equal
			// outright; otherwise operation and value must both match, with null and empty values
			// counted as equal.
			return SpecialOperation != SpecialOperation.None
				|| Operation == other.Operation
				&& (Value == other.Value || (string.IsNullOrEmpty(Value) && string.IsNullOrEmpty(other.Value)));
		}
		#endregion

		#region IRaiseChangedExplicitly Members
		public event EventHandler<ChangeRaisedEventArgs> Changed;

		/// <summary>
		/// Raises Changed with this instance as sender and raisedBy in the args; the property
		/// setters here do not raise it.
		/// </summary>
		public void RaiseChanged(object raisedBy)
		{
			Changed?.Invoke(this, new ChangeRaisedEventArgs(raisedBy));
		}
		#endregion
	}
}
