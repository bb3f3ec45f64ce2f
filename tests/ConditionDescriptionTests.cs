/*
 * Tests the condition type through a small subclass. They cover how a semicolon-separated value
 * string is split, how it is escaped and quoted into query text, how it is shown in a culture or
 * through catalogue entries, how older numeric values are converted, and how conditions compare.
 * Tests that depend on number or date formatting run under a temporarily swapped current culture,
 * so results do not depend on the machine's settings.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Globalization;
	using Xunit;
	using Zenlelio.WELVIREL.Globals;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

	public class ConditionDescriptionTests
	{
		/// <summary>A caller's condition; on a catalogue attribute (<see cref="FieldType.Int"/> with catalogues given) it shows the entries' descriptions.</summary>
		private sealed class Condition : ConditionDescription
		{
			/// <summary>
			/// FieldType returns this field; the special-operation constructor leaves it at its
			/// default.
			/// </summary>
			private readonly FieldType _FieldType;

			public Condition(FieldType fieldType, Operation operation, string value) : base(operation, value)
			{
				_FieldType = fieldType;
			}

			public Condition(SpecialOperation operation) : base(operation)
			{
			}

			public override FieldType FieldType => _FieldType;

			public override string SearchKey => "2001";

			public override bool HasDefinition() => true;

			protected override string GetConditionValueAsDisplayString(string part, CatalogCollection catalogs, AttributeDefinition[] catalogAttributes)
			{
				// With catalogues given, exactly one catalogue is expected, because Single throws
				// otherwise. The part is parsed as a short and used as the entry key, so part "1"
				// picks entry key 1 and a part that is not a short number throws.
				var entry = catalogs == null ? null : System.Linq.Enumerable.Single(catalogs)[short.Parse(part)];
				// Falls back to the base display when there is no catalogue or no entry, so plain
				// values still render normally.
				return entry?.GetDescription(catalogAttributes) ?? base.GetConditionValueAsDisplayString(part, catalogs, catalogAttributes);
			}
		}

		/// <summary>
		/// Sets CurrentCulture to the named culture for the call and restores the previous culture
		/// in finally, even when action throws, so later tests on the thread keep their culture.
		/// </summary>
		private static T InCulture<T>(string culture, Func<T> action)
		{
			var old = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo(culture);
			try
			{
				return action();
			}
			finally
			{
				CultureInfo.CurrentCulture = old;
			}
		}

		[Fact]
		public void GetValue2QdbQuery_JoinsTheValuesWithSqlWildcards()
		{
			// Quotes let a value contain the separator, so "a;b" stays one value.
			var condition = new Condition(FieldType.String, Operation.Like, "Bore*; \"a;b\"; x?");

			Assert.True(condition.IsValid());
			Assert.Equal(new[] { "Bore*", "a;b", "x?" }, condition.GetConditionValues());
			// Wildcards become SQL ones: * turns into % and ? into _. The values are joined with
			// bare commas.
			Assert.Equal("Bore%,a;b,x_", condition.GetValue2QdbQuery(false));
		}

		/// <summary>
		/// With escaping, a literal _ or % gets a backslash before wildcards are translated. Equals
		/// never translates wildcards. Equals without escaping wraps each value in single quotes
		/// and doubles an inner quote, so it's becomes 'it''s'. A value made only of blanks and
		/// separators gives null.
		/// </summary>
		[Theory]
		[InlineData(Operation.Like, true, "a_b%*?", "a\\_b\\%%_")]
		[InlineData(Operation.Like, false, "a_b%*?", "a_b%%_")]
		[InlineData(Operation.Equals, true, "a_b%*?", "a_b%*?")]
		[InlineData(Operation.Equals, false, "1,5; it's", "'1,5','it''s'")]
		[InlineData(Operation.Equals, false, " ; ", null)]
		public void GetValue2QdbQuery_EscapesAndQuotesAsTheQueryNeeds(Operation operation, bool escape, string value, string expected)
		{
			Assert.Equal(expected, new Condition(FieldType.String, operation, value).GetValue2QdbQuery(escape));
		}

		[Fact]
		public void ABadValue_IsReportedWhereAllValuesAreNeeded()
		{
			// The quote before b is never closed, so the string cannot be split.
			var condition = new Condition(FieldType.String, Operation.Equals, "a; \"b");

			// The message carries the whole raw value, and the splitting failure is kept as the
			// inner exception.
			var error = Assert.Throws<ArgumentException>(() => condition.GetConditionValues());
			Assert.Contains("a; \"b", error.Message);
			Assert.NotNull(error.InnerException);
			Assert.Throws<ArgumentException>(() => condition.GetValue2QdbQuery(false));
			// GetValidConditionValues keeps the values parsed before the error instead of
			// throwing. ValueToString returns the raw text unchanged.
			Assert.Equal(new[] { "a" }, condition.GetValidConditionValues());
			Assert.Equal("a; \"b", condition.ValueToString(null, null));
			// SplitConditionValueString reports the failure in its result rather than throwing;
			// here text follows a closing quote.
			Assert.NotNull(ConditionDescription.SplitConditionValueString("\"a\"b").Error);
		}

		/// <summary>
		/// Under de-DE, separators are normalised to "; " and an all-blank value is quoted so it
		/// stays visible. Floats use a decimal comma and an expanded exponent (2E3 gives 2000).
		/// Ints lose leading zeros, and a value that does not parse, such as x, is shown as typed.
		/// </summary>
		[Theory]
		[InlineData(FieldType.String, "a;b", "a; b")]
		[InlineData(FieldType.String, "  ", "\"  \"")]
		[InlineData(FieldType.Float, "1.5; 2E3", "1,5; 2000")]
		[InlineData(FieldType.Int, "007; x", "7; x")]
		[InlineData(FieldType.DateTime, "2020-01-02T03:04:05", "02.01.2020 03:04:05")]
		public void ValueToString_ShowsTheValuesInTheCurrentCulture(FieldType fieldType, string value, string expected)
		{
			var condition = new Condition(fieldType, Operation.Equals, value);

			Assert.Equal(expected, InCulture("de-DE", () => condition.ValueToString(null, null)));
		}

		[Fact]
		public void ValueToString_ShowsCatalogueValuesByTheirEntries()
		{
			// One catalogue with a single entry, key 1, whose second column contains the
			// separator.
			var catalog = new Catalog { Uuid = Guid.NewGuid(), CatalogEntries = new[] { new CatalogEntry { Key = 1, Attributes = new[] { new Attribute(4000, "red"), new Attribute(4001, "1;2") } } } };
			var columns = new[] { new AttributeDefinition { Key = 4000 }, new AttributeDefinition { Key = 4001 } };
			var condition = new Condition(FieldType.Int, Operation.Equals, "1");

			// The entry's description joins its column values with " - ". Because the description
			// contains a semicolon, ValueToString quotes it, while GetSearchPartsForDisplay
			// returns it unquoted.
			Assert.Equal("\"red - 1;2\"", condition.ValueToString(new CatalogCollection(new[] { catalog }), columns));
			Assert.Equal(new[] { "red - 1;2" }, condition.GetSearchPartsForDisplay(new CatalogCollection(new[] { catalog }), columns));
		}

		/// <summary>
		/// Only numeric fields from versions before 5.6 are rewritten: "1,5; 2" becomes "1.5; 2"
		/// and "12;-3" is re-joined as "12; -3". A 5.6.1 value and a string field keep their text.
		/// </summary>
		[Theory]
		[InlineData(FieldType.Float, "5.6.0", "1,5; 2", "1.5; 2")]
		[InlineData(FieldType.Int, "5.0", "12;-3", "12; -3")]
		[InlineData(FieldType.Float, "5.6.1", "1,5", "1,5")]
		[InlineData(FieldType.String, "5.0", "1,5", "1,5")]
		public void ConvertTo56_RewritesOlderNumbersInvariantly(FieldType fieldType, string version, string value, string expected)
		{
			var condition = new Condition(fieldType, Operation.Equals, value);

			var converted = InCulture("de-DE", () => ConditionDescription.ConvertTo56(condition, new Version(version)));

			// The conversion changes the value in place and returns the same instance.
			Assert.Same(condition, converted);
			Assert.Equal(expected, converted.Value);
		}

		[Fact]
		public void Equality_ComparesOperationAndValueOrTheSpecialOperation()
		{
			var a = new Condition(FieldType.String, Operation.Equals, "a");
			var all = new Condition(SpecialOperation.DisplayAll);

			Assert.True(a == new Condition(FieldType.String, Operation.Equals, "a"));
			Assert.Equal(a.GetHashCode(), new Condition(FieldType.String, Operation.Equals, "a").GetHashCode());
			Assert.True(a != new Condition(FieldType.String, Operation.NotEquals, "a"));
			Assert.True(a != new Condition(FieldType.String, Operation.Equals, "b"));
			// An empty value and a null value count as equal.
			Assert.True(new Condition(FieldType.String, Operation.Equals, "") == new Condition(FieldType.String, Operation.Equals, null));
			Assert.True(all == new Condition(SpecialOperation.DisplayAll));
			Assert.True(all != new Condition(SpecialOperation.DisplayNone));
			Assert.False(a == null);
			Assert.True((Condition)null == null);
			// A special operation reports NotEquals with an empty value and is valid, whereas an
			// ordinary Equals with an empty value is not.
			Assert.Equal((Operation.NotEquals, "", true), (all.Operation, all.Value, all.IsValid()));
			Assert.False(new Condition(FieldType.String, Operation.Equals, "").IsValid());
		}
	}
}
