/*
 * Tests how an inspection plan entity converts between its in-memory form, an XML round trip and
 * the REST attribute model. A shared configuration defines one attribute of each kind, plus two
 * catalogue attributes: one whose catalogue is in the shared collection and one whose catalogue is
 * not. Characteristic builds an entity holding values for all of them. The REST model stores
 * values as server strings, and converting back parses each value by its key's definition type,
 * resolving catalogue keys through the collection.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
	using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

	public class EntityConversionTests
	{
		/// <summary>
		/// Ties attribute 2005 in Config to the only catalogue in Catalogs; 2006 points to a fresh
		/// Guid that no catalogue has.
		/// </summary>
		private static readonly Guid CatalogUuid = Guid.NewGuid();

		private static readonly CatalogCollection Catalogs = new CatalogCollection(new[]
		{
			new Catalog { Uuid = CatalogUuid, CatalogEntries = new[] { new CatalogEntry { Key = 3, Attributes = new[] { new Attribute(4000, "three") } } } }
		});

		private static readonly Configuration Config = new Configuration
		{
			PartAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition { Key = 1001, Type = AttributeType.AlphaNumeric } },
			CharacteristicAttributes = new AbstractAttributeDefinition[]
			{
				new AttributeDefinition { Key = 2001, Type = AttributeType.AlphaNumeric },
				new AttributeDefinition { Key = 2101, Type = AttributeType.Float },
				new AttributeDefinition { Key = 2022, Type = AttributeType.Integer },
				new AttributeDefinition { Key = 2030, Type = AttributeType.DateTime },
				new CatalogAttributeDefinition { Key = 2005, Catalog = CatalogUuid },
				new CatalogAttributeDefinition { Key = 2006, Catalog = Guid.NewGuid() }
			}
		};

		private static readonly DateTime Date = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);

		private static SimpleInspectionPlanEntity Characteristic()
		{
			var path = OfflineInspectionPlanModelTests.P("Engine/#Bore/#Bore.X");
			// The uuid, version 7, timestamp and comment "c" are checked after each conversion.
			return new SimpleInspectionPlanEntity(Guid.NewGuid(), 7, Date, "c", path, InspectionPlanEntity.Characteristic)
			{
				[2001] = "K1",
				[2101] = 0.1,
				[2022] = 3,
				[2030] = Date,
				[2005] = Catalogs[CatalogUuid][3],
				[2006] = ""
			};
		}

		[Fact]
		public void Serialize_LoadsBackEveryAttributeKind()
		{
			var entity = Characteristic();
			var stream = new MemoryStream();
			// Disposing the writer completes the XML before stream.ToArray copies the bytes for
			// reading.
			using (var writer = Serializer.CreateXmlStreamSerializer(stream))
			{
				writer.PushNode("Entity");
				entity.Serialize(writer);
				writer.PopNode();
			}

			var loaded = SimpleInspectionPlanEntity.Deserialize(Deserializer.CreateXmlStreamDeserializer(new MemoryStream(stream.ToArray())));

			Assert.Equal(entity.Path, loaded.Path);
			Assert.Equal(InspectionPlanEntity.Characteristic, loaded.Type);
			// Version comes back unsigned, so the expected 7u must have that type for Assert.Equal
			// to match.
			Assert.Equal(new object[] { entity.Uuid, 7u, entity.Timestamp }, new object[] { loaded.Uuid, loaded.Version, loaded.Timestamp });
			Assert.Equal(new object[] { "K1", 0.1, 3, Date, "" }, new[] { 2001, 2101, 2022, 2030, 2006 }.Select(k => loaded[(ushort)k]));
			// The catalogue value is read back as an entry, so its column 4000 text is compared.
			Assert.Equal("three", loaded.GetCatalogueEntry(2005).GetAttributeValue(4000));
		}

		[Fact]
		public void Geometry_IsReadFromTheCoordinatesOfACharacteristic()
		{
			var entity = Characteristic();
			// Each coordinate attribute gets its key minus 2000, so 2812 holds 812 and 2543 holds
			// 543.
			foreach (var key in new ushort[] { 2812, 2813, 2543, 2544, 2545, 2540, 2541 })
			{
				entity[key] = key - 2000.0;
			}

			Assert.Equal(new System.Windows.Point(812, 813), entity.GetDrawingTarget());
			Assert.Equal(new System.Windows.Media.Media3D.Point3D(543, 544, 545), entity.GetCadLocation());
			// The direction stays null while its third component, 2542, is unset.
			Assert.Null(entity.GetCadDirection());
			entity[2542] = 542.0;
			Assert.Equal(new System.Windows.Media.Media3D.Vector3D(540, 541, 542), entity.GetCadDirection());

			var part = new SimpleInspectionPlanEntity(entity.Path.ParentPartPath, InspectionPlanEntity.Part) { [2812] = 1.0, [2813] = 2.0 };
			// A part gives no drawing target even with the same coordinate attributes set.
			Assert.Null(part.GetDrawingTarget());
		}

		[Fact]
		public void ToInspectionPlanBase_AndBack_KeepTheTypedValues()
		{
			var entity = Characteristic();
			// A null value is dropped: the REST form has no 2101 attribute, and the entity built
			// back reports that value as missing.
			entity[2101] = null;
			var parent = new SimpleInspectionPlanEntity(entity.Path.ParentPath, InspectionPlanEntity.Characteristic);

			var rest = entity.ToInspectionPlanBase();
			var back = rest.ToSimpleInspectionPlanEntity(Config, Catalogs, parent);

			Assert.IsType<InspectionPlanCharacteristic>(rest);
			// A catalogue entry is written by its key, here "3".
			Assert.Equal("3", rest[2005]);
			Assert.Null(rest.GetAttribute(2101));
			Assert.Equal(new object[] { entity.Uuid, entity.Path, "c", 7u, parent }, new object[] { back.Uuid, back.Path, back.Comment, back.Version, back.Parent });
			// The DateTime value comes back converted to local time.
			Assert.Equal(new object[] { "K1", 3, Date.ToLocalTime() }, new[] { 2001, 2022, 2030 }.Select(k => back[(ushort)k]));
			// The parsed entry's ToString shows its column text.
			Assert.Equal("three", back.GetCatalogueEntry(2005).ToString());
			Assert.False(back.EntityValueExists(2101));
			Assert.IsType<InspectionPlanPart>(new SimpleInspectionPlanEntity(entity.Path.ParentPartPath, InspectionPlanEntity.Part).ToInspectionPlanBase());
		}

		[Fact]
		public void AttributeConverter_WritesTheServersStrings()
		{
			var entry = new CatalogEntry { Key = 4 };

			Assert.Null(AttributeConverter.Convert(null, 1));
			Assert.Equal(new Attribute(2, "1.5"), AttributeConverter.Convert(1.5, 2));
			// Catalogue entries and their descriptions both write the entry key, and DateTime
			// values are written in UTC ISO form ending in Z. Doubles use the round-trip form, so
			// 0.1 is written as 0.10000000000000001.
			Assert.Equal(new[] { "4", "4", "x", "2024-05-06T07:08:09Z", "7", "0.10000000000000001" },
				new object[] { entry, new CatalogEntryDescription(entry, new AttributeDefinition[0]), "x", Date, 7, 0.1 }.Select(AttributeConverter.ConvertValueToString));
			Assert.Null(AttributeConverter.ConvertValueToString(DBNull.Value));
			// An attribute whose value is null is left out of the result.
			Assert.Equal(new[] { new Attribute(1, "a") }, AttributeConverter.Convert(new[] { new AttributeValue(1, "a"), new AttributeValue(2, null) }));
		}

		/// <summary>
		/// A value that does not parse as the definition's type gives null: "abc" for a float,
		/// "1.5" for an integer and "x" for a catalogue key. Key "5" on 2006, whose catalogue is
		/// not in the collection, still yields an entry with that key but no column text.
		/// </summary>
		[Theory]
		[InlineData(2001, "K1", "K1")]
		[InlineData(2101, "0.25", 0.25)]
		[InlineData(2101, "abc", null)]
		[InlineData(2022, "12", 12)]
		[InlineData(2022, "1.5", null)]
		[InlineData(2005, "3", "three")]
		[InlineData(2006, "5", "#5")]
		[InlineData(2005, "x", null)]
		public void GetParsedAttributeValue_ParsesByTheDefinitionsType(int key, string value, object expected)
		{
			var parsed = Config.GetDefinition((ushort)key).GetParsedAttributeValue(Catalogs, new Attribute((ushort)key, value));

			// Catalogue results are compared by column 4000, or by # and the key when that column
			// has no value.
			Assert.Equal(expected, parsed is CatalogEntry entry ? entry.GetAttributeValue(4000) ?? "#" + entry.Key : parsed);
		}

		[Fact]
		public void GetParsedAttributeValue_ReadsADateAsLocalTime()
		{
			var parsed = Config.GetDefinition(2030).GetParsedAttributeValue(Catalogs, new Attribute(2030, "2024-05-06T07:08:09Z"));

			Assert.Equal(Date.ToLocalTime(), parsed);
			Assert.Equal(DateTimeKind.Local, ((DateTime)parsed).Kind);
			// A null attribute parses to null.
			Assert.Null(Config.GetDefinition(2030).GetParsedAttributeValue(Catalogs, null));
		}
	}
}
