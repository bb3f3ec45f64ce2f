/*
 * Tests of how catalog entries and connected inspection plans are shown: colour indices and
 * descriptions of catalog entries, the order and equality of entry descriptions, and the display
 * name of a connected model's root part. The catalog tests build entries in memory. The display
 * name tests first write a root part name to a server through the database factory, then connect a
 * fresh model to the same connection.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;
	using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

	public class CatalogDisplayTests
	{
		private const ushort ColorKey = 2902;
		private const ushort RootNameKey = 1002;
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();
		/// <summary>
		/// Column 4001's description starts with a dot and 4002 has none; the description tests
		/// expect the value under 4001 to be left out.
		/// </summary>
		private static readonly AttributeDefinition[] Columns = { new AttributeDefinition { Key = 4000, Description = "Name" }, new AttributeDefinition { Key = 4001, Description = ".internal" }, new AttributeDefinition { Key = 4002 } };

		private static CatalogEntry Entry(short key, params string[] values)
		{
			// The i-th value goes under attribute 4000 + i, so values line up with the Columns
			// keys.
			return new CatalogEntry { Key = key, Attributes = values.Select((v, i) => new Attribute((ushort)(4000 + i), v)).ToArray() };
		}

		private static CatalogEntry Colored(short key, string color)
		{
			return new CatalogEntry { Key = key, Attributes = color == null ? new Attribute[0] : new[] { new Attribute(ColorKey, color) } };
		}

		private static Catalog ColorCatalog(params ushort[] validAttributes)
		{
			// Entries 1, 4 and 5 carry a colour attribute; entries 0, 2 and 3 have none, so their
			// index comes from their key.
			return new Catalog { ValidAttributes = validAttributes, CatalogEntries = new[] { Colored(0, null), Colored(1, "1"), Colored(2, null), Colored(3, null), Colored(4, "4"), Colored(5, "0") } };
		}

		[Fact]
		public void GetColorIndexForEntry_TakesTheColourAttributeAndGivesCollidingEntriesFreeIndices()
		{
			var catalog = ColorCatalog(4000, ColorKey);

			// Entry 1 ("1") takes index 0 and entry 4 ("4") takes 3; entry 5 ("0") has no valid
			// colour and keeps its key 5. Entry 0 would collide with entry 1 on index 0 and gets
			// 6; entry 3 would collide with entry 4 on index 3 and gets 7.
			Assert.Equal(new int?[] { 6, 0, 2, 7, 3, 5 }, Enumerable.Range(0, 6).Select(key => catalog.GetColorIndexForEntry((short)key)));
		}

		[Theory]
		[InlineData(3, 3)]
		[InlineData(9, null)]
		[InlineData(-1, null)]
		public void GetColorIndexForEntry_WithoutColourAttributeIsTheKey(short key, int? expected)
		{
			// Key 9 is not in the catalog and -1 is never a key, so both give null.
			Assert.Equal(expected, ColorCatalog(4000).GetColorIndexForEntry(key));
			Assert.Null(((Catalog)null).GetColorIndexForEntry(key));
		}

		[Theory]
		[InlineData("3", 2)]
		[InlineData("0", null)]
		[InlineData("red", null)]
		[InlineData(null, null)]
		public void GetColorIndex_IsTheOneBasedColourAttribute(string color, int? expected)
		{
			// "3" gives 2 because the attribute counts from one; "0" and text that is not a number
			// give null.
			Assert.Equal(expected, Colored(1, color).GetColorIndex());
		}

		[Theory]
		[InlineData(new[] { "a", "hidden", "c" }, "a - c")]
		[InlineData(new[] { "a", "a", "a" }, "a")]
		[InlineData(new[] { "a", "b", " " }, "a")]
		[InlineData(new[] { "x" }, "x")]
		[InlineData(new[] { " " }, "")]
		public void GetDescription_JoinsTheVisibleValues(string[] values, string expected)
		{
			// Hidden and blank values are dropped and repeated values appear once: in { "a", "a",
			// "a" } the middle one is hidden and the other two collapse to "a".
			Assert.Equal(expected, Entry(1, values).GetDescription(Columns));
			Assert.Equal("", Entry(1, values).GetDescription(null));
		}

		[Fact]
		public void CatalogEntryDescription_OrdersTheEmptyEntryFirstThenLogically()
		{
			var entry = Entry(7, "Item 1");
			var descriptions = new[] { Entry(10, "item 10"), Entry(2, "Item 2"), Entry(0, "zzz"), entry }.Select(e => new CatalogEntryDescription(e, Columns)).ToList();

			descriptions.Sort();

			// The entry with key 0 comes first even though "zzz" sorts last by name; "item 10"
			// follows "Item 2", so the comparison ignores case and reads the digits as numbers.
			Assert.Equal(new[] { "zzz", "Item 1", "Item 2", "item 10" }, descriptions.Select(d => d.ToString()));
			Assert.True(descriptions[1].Equals(new CatalogEntryDescription(entry, null)));
			Assert.Equal(entry.GetHashCode(), descriptions[1].GetHashCode());
			// Equality follows the entry instance, not its key or values: a new entry with the
			// same key and text is not equal.
			Assert.False(descriptions[1].Equals(new CatalogEntryDescription(Entry(7, "Item 1"), Columns)));
		}

		private static InspectionPlanModel Connect(string url, string rootName, ClientAuthenticationMode mode = ClientAuthenticationMode.Basic)
		{
			var connection = new DatabaseConnection(url, "Plant") { ClientAuthenticationMode = mode };
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				// The root name is written through the data service before the model connects, so
				// the model reads it when it connects.
				database.DataServiceRest.UpdateConfiguration(new Configuration { PartAttributes = new[] { new AttributeDefinition { Key = RootNameKey, Type = AttributeType.AlphaNumeric } } }).Wait();
				database.DataServiceRest.UpdateParts(new[] { new InspectionPlanPart { Path = PathInformation.Root, Attributes = new[] { new Attribute(RootNameKey, rootName) } } }).Wait();
			}

			var model = new InspectionPlanModel(Factory);
			model.Connect(connection);
			return model;
		}

		[Fact]
		public void GetRootPartDisplayName_IsTheRootPartsName()
		{
			Assert.Equal("Main plant", Connect("mem://rootname-named", "Main plant").GetRootPartDisplayName());
		}

		[Fact]
		public void GetRootPartDisplayName_IsElseTheConnectionsNameWithTheUserOfASecureServer()
		{
			CredentialCache.Default.Add(new Uri("https://rootname-secure"), ClientAuthenticationMode.Basic, "anna");

			// A blank root name falls back to the connection's name "Plant".
			Assert.Equal("Plant", Connect("mem://rootname-plain", " ").GetRootPartDisplayName());
			Assert.Equal("Plant [anna]", Connect("https://rootname-secure", null).GetRootPartDisplayName());
			Assert.Equal("Plant [" + Environment.UserName + "]", Connect("https://rootname-integrated", null, ClientAuthenticationMode.PiWebIntegration).GetRootPartDisplayName());
			// An https server with no cached credential adds no user name.
			Assert.Equal("Plant", Connect("https://rootname-anonymous", null).GetRootPartDisplayName());
			Assert.Null(new InspectionPlanModel(Factory).GetRootPartDisplayName());
			Assert.Null(((InspectionPlanModel)null).GetRootPartDisplayName());
		}
	}
}
