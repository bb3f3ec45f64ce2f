/*
 * Tests extension methods that read and write limits, tolerances and settings of a characteristic
 * in a writable model connected to an in-memory server. Connect defines float, text, integer and
 * catalogue attributes and fills three catalogues. It then creates part Engine holding the group
 * characteristic Bore, which holds Bore.X with the given attributes, and Bore fetches Bore.X back
 * through the model. Setters write through the model, so tests re-read the entity by path before
 * checking stored values. Toleranced gives nominal 10 with tolerances -1 and +2, so the
 * specification limits are 9 and 12.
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
	using Zenlelio.WELVIREL.PiWeb.Metrology;
	using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
	using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
	using Zenlelio.WELVIREL.PiWeb.Statistics.Integration;
	using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
	using K = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.WellKnownEntityAttributes.Characteristic;

	public class InspectionPlanEntityExtensionsTests
	{
		/// <summary>
		/// Keys for the warning limits; Connect adds them to the float definitions.
		/// </summary>
		private const ushort LowerWarningKey = 2130;
		private const ushort UpperWarningKey = 2131;
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();
		private static readonly Guid InputCatalog = Guid.NewGuid();
		private static readonly Guid TypeCatalog = Guid.NewGuid();
		private static readonly Guid AuditCatalog = Guid.NewGuid();
		private static readonly PathInformation PartPath = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Engine"));

		/// <summary>
		/// Automatic warning limits at half of the tolerance.
		/// </summary>
		private static readonly ToleranceLimitsConfiguration HalfWarning = new ToleranceLimitsConfiguration { WarningLimits = new ToleranceLimits { AutoLimit = true, AutoLimitToleranceUsage = 50 } };

		/// <summary>A connected writable model whose part "Engine" holds the characteristic "Bore.X" with <paramref name="attributes"/>.</summary>
		private static WritableInspectionPlanModel Connect(string url, params Attribute[] attributes)
		{
			var connection = new DatabaseConnection(url, "test");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				var floats = new[] { K.Nominal, K.LowerSpecificationLimit, K.UpperSpecificationLimit, K.LowerTolerance, K.UpperTolerance, K.Desired, LowerWarningKey, UpperWarningKey };
				// Each key gets a definition of its kind, so values are stored and parsed as that
				// type.
				var definitions = floats.Select(k => (AbstractAttributeDefinition)new AttributeDefinition { Key = k, Type = AttributeType.Float })
					.Concat(new[] { K.Category, K.DesiredUnit, K.Formula }.Select(k => new AttributeDefinition { Key = k, Type = AttributeType.AlphaNumeric }))
					.Concat(new[] { K.Decimals, LimitProvider.LowerBoundaryTypeKey, LimitProvider.UpperBoundaryTypeKey }.Select(k => new AttributeDefinition { Key = k, Type = AttributeType.Integer }))
					.Concat(new[] { K.ToleranceInput, K.GroupType }.Select(k => new CatalogAttributeDefinition { Key = k, Catalog = InputCatalog }))
					.Concat(new[] { new CatalogAttributeDefinition { Key = K.Type, Catalog = TypeCatalog }, new CatalogAttributeDefinition { Key = K.AuditFunction, Catalog = AuditCatalog } });
				database.DataServiceRest.UpdateConfiguration(new Configuration { CharacteristicAttributes = definitions.ToArray() }).Wait();
				// Entries are keyed by position. In the input catalogue key 1 is manual and key 2
				// is logical, in the type catalogue key 1 is attribute, and in the audit catalogue
				// key 1 is Torque.
				database.DataServiceRest.UpdateCatalogs(new[]
				{
					Catalog(InputCatalog, 4000, "", "manual", "logical"),
					Catalog(TypeCatalog, 4000, "measurement", "attribute"),
					Catalog(AuditCatalog, WellKnownEntityAttributes.Catalog.CatalogController.AuditFunction, "", "Torque")
				}).Wait();
				database.DataServiceRest.CreateParts(new[] { new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = PartPath } }).Wait();
				// Group type 2 resolves to the logical entry, which makes Bore a logical group.
				var group = new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = PartPath + new PathElement(InspectionPlanEntity.Characteristic, "Bore"), Attributes = new[] { new Attribute(K.GroupType, 2) } };
				var characteristic = new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = group.Path + new PathElement(InspectionPlanEntity.Characteristic, "Bore.X"), Attributes = attributes };
				database.DataServiceRest.CreateCharacteristics(new[] { group, characteristic }).Wait();
			}

			var model = new WritableInspectionPlanModel(Factory);
			model.Connect(connection, EmptyLoginRequestHandler.Instance);
			return model;
		}

		private static Catalog Catalog(Guid uuid, ushort column, params string[] values)
		{
			// Each value becomes an entry keyed by its index, with the value in the single valid
			// column.
			return new Catalog { Uuid = uuid, ValidAttributes = new[] { column }, CatalogEntries = values.Select((v, i) => new CatalogEntry { Key = (short)i, Attributes = new[] { new Attribute(column, v) } }).ToArray() };
		}

		private static IInspectionPlanEntity Bore(AbstractInspectionPlanModel model)
		{
			// Engine's only child is the group Bore, and its only child is Bore.X, which is
			// returned.
			return model.GetChildren(model.GetChildren(PartPath, true).Single().Path, true).Single();
		}

		private static Attribute[] Toleranced(params Attribute[] more)
		{
			return new[] { new Attribute(K.Nominal, 10.0), new Attribute(K.LowerTolerance, -1.0), new Attribute(K.UpperTolerance, 2.0) }.Concat(more).ToArray();
		}

		[Fact]
		public void Limits_ReadStoredLimitsAndKeepTheSideOfANaturalBorder()
		{
			// Stored warning limits are 9.2 and 11.8, with the upper boundary marked natural.
			var bore = Bore(Connect("mem://extensions-natural", Toleranced(new Attribute(LowerWarningKey, 9.2), new Attribute(UpperWarningKey, 11.8), new Attribute(LimitProvider.UpperBoundaryTypeKey, LimitProvider.NaturalBoundary))));
			var stored = new ToleranceLimits { LowerLimitKey = LowerWarningKey, UpperLimitKey = UpperWarningKey };
			var auto = new ToleranceLimits { AutoLimit = true, AutoLimitToleranceUsage = 50, LowerLimitKey = LowerWarningKey, UpperLimitKey = UpperWarningKey };

			var read = bore.GetLimit(stored, ToleranceUsageMode.RelativeToNominal);
			var computed = bore.GetLimit(auto, ToleranceUsageMode.RelativeToNominal);
			var interval = bore.GetControlChartInterval(new ControlChartInterval { LowerLimitKey = LowerWarningKey, UpperLimitKey = UpperWarningKey }, new Tolerance(9.6, 10.4), true);
			var configured = bore.GetControlChartInterval(new ControlChartInterval { LowerLimitKey = LowerWarningKey, UpperLimitKey = UpperWarningKey }, new Tolerance(9.6, 10.4), false);

			Assert.False(bore.HasNaturalLowerBorder());
			Assert.True(bore.HasNaturalUpperBorder());
			Assert.Equal((9.2, 11.8), (read.LowerTol, read.UpperTol));
			// Stored limits are read as written. The automatic limit takes 50% of the lower
			// tolerance, giving 10 - 0.5 = 9.5, but the natural upper side keeps the stored 11.8.
			// With the flag true, the control chart interval takes its lower side from the passed
			// tolerance (9.6) and keeps the natural 11.8. With the flag false, it uses the stored
			// 9.2 and 11.8.
			Assert.Equal((9.5, 11.8), (computed.LowerTol, computed.UpperTol));
			Assert.Equal((9.6, 11.8), (interval.LowerTol, interval.UpperTol));
			Assert.Equal((9.2, 11.8), (configured.LowerTol, configured.UpperTol));
		}

		/// <summary>
		/// The limits are 9 and 12. A value of 13 is 1 above the upper limit, and 7.5 is 1.5 below
		/// the lower limit, reported as negative. A value inside the limits, or no value at all,
		/// gives null.
		/// </summary>
		[Theory]
		[InlineData(13.0, 1.0)]
		[InlineData(7.5, -1.5)]
		[InlineData(10.0, null)]
		[InlineData(null, null)]
		public void GetLimitExceedance_IsTheDistanceBeyondTheNearestLimit(double? actual, double? expected)
		{
			var bore = Bore(Connect("mem://extensions-exceed-" + actual, Toleranced()));

			Assert.Equal(expected, bore.GetLimitExceedance(actual, WellKnownToleranceLimits.SpecificationLimits, HalfWarning));
		}

		/// <summary>
		/// Setting one half of a limit and tolerance pair recomputes the other half from nominal
		/// 10. Limit 13 gives tolerance 3, tolerance 0.5 gives limit 10.5, limit 8 gives tolerance
		/// -2, and tolerance -3 gives limit 7.
		/// </summary>
		[Theory]
		[InlineData("UpperLimit", 13.0, K.UpperSpecificationLimit, K.UpperTolerance, 3.0)]
		[InlineData("UpperTolerance", 0.5, K.UpperTolerance, K.UpperSpecificationLimit, 10.5)]
		[InlineData("LowerLimit", 8.0, K.LowerSpecificationLimit, K.LowerTolerance, -2.0)]
		[InlineData("LowerTolerance", -3.0, K.LowerTolerance, K.LowerSpecificationLimit, 7.0)]
		public void Set_KeepsLimitAndToleranceConsistentWithTheNominalAndMarksManualInput(string setter, double value, ushort key, ushort partnerKey, double partner)
		{
			var model = Connect("mem://extensions-set-" + setter, Toleranced());
			var bore = Bore(model);
			// Picks the setter by name; the cast on one branch gives the conditional chain its
			// delegate type.
			Func<IInspectionPlanEntity, WritableInspectionPlanModel, object, bool> set =
				setter == "UpperLimit" ? InspectionPlanEntityExtensions.SetUpperSpecificationLimit
				: setter == "UpperTolerance" ? InspectionPlanEntityExtensions.SetUpperTolerance
				: setter == "LowerLimit" ? (Func<IInspectionPlanEntity, WritableInspectionPlanModel, object, bool>)InspectionPlanEntityExtensions.SetLowerSpecificationLimit
				: InspectionPlanEntityExtensions.SetLowerTolerance;

			Assert.True(set(bore, model, value));

			// Re-read by path, since the setter wrote through the model.
			bore = model[bore.Path];
			Assert.Equal(value, bore.GetNumber(key));
			Assert.Equal(partner, bore.GetNumber(partnerKey));
			// The setter also sets the tolerance input to the manual entry.
			Assert.Equal("manual", bore.GetString(K.ToleranceInput));
		}

		[Fact]
		public void Set_WithoutNominalLeavesThePartnerAndAnUnchangedValueIsNoChange()
		{
			// No nominal is stored, so a new limit cannot be turned into a tolerance.
			var model = Connect("mem://extensions-set-rules", new Attribute(K.UpperSpecificationLimit, 12.0), new Attribute(K.UpperTolerance, 2.0));
			var bore = Bore(model);

			// Writing the stored value 12 again reports no change and does not mark manual input.
			Assert.False(bore.SetUpperSpecificationLimit(model, 12.0));
			Assert.NotEqual("manual", model[bore.Path].GetString(K.ToleranceInput));
			// DBNull clears the limit and leaves the tolerance at 2.
			Assert.True(bore.SetUpperSpecificationLimit(model, DBNull.Value));
			Assert.Null(model[bore.Path].GetNumber(K.UpperSpecificationLimit));
			Assert.Equal(2.0, model[bore.Path].GetNumber(K.UpperTolerance));
		}

		[Fact]
		public void LimitPercentage_ReadsAndWritesTheShareOfTheTolerance()
		{
			var model = Connect("mem://extensions-percentage", Toleranced(new Attribute(UpperWarningKey, 11.0)));
			var bore = Bore(model);

			// The stored upper warning limit of 11 lies halfway from nominal 10 to the upper limit
			// 12, hence 50. Key 9999, which holds no value, gives null.
			Assert.Equal(50.0, bore.GetLimitPercentageValue(HalfWarning, model, UpperWarningKey));
			Assert.Null(bore.GetLimitPercentageValue(HalfWarning, model, 9999));

			// 75% of the upper tolerance 2 stores 11.5, and 50% of the lower tolerance -1 stores
			// 9.5.
			bore.SetUpperLimitPercentageValue(HalfWarning, model, UpperWarningKey, 75.0);
			bore.SetLowerLimitPercentageValue(HalfWarning, model, LowerWarningKey, 50.0);
			bore.SetLimitValue(model, K.Desired, 10.2);

			bore = model[bore.Path];
			Assert.Equal(11.5, bore.GetNumber(UpperWarningKey));
			Assert.Equal(9.5, bore.GetNumber(LowerWarningKey));
			Assert.Equal(10.2, bore.GetDesired());
		}

		[Fact]
		public void ValueReads_GiveTheCharacteristicsSettings()
		{
			var bore = Bore(Connect("mem://extensions-values", new Attribute(K.Nominal, 10.0), new Attribute(K.Decimals, 3), new Attribute(K.DesiredUnit, "mm"), new Attribute(K.Category, "A"),
				new Attribute(K.Formula, "x*2"), new Attribute(K.Type, 1), new Attribute(K.AuditFunction, 1)));

			Assert.Equal(10.0, bore.GetNominal());
			Assert.Equal(3, bore.GetDecimals());
			Assert.Equal("mm", bore.GetUnit());
			Assert.Equal("A", bore.GetCategory());
			// A stored formula marks the characteristic as calculated.
			Assert.True(bore.IsCalculatedCharacteristic());
			// The test expects X as the coordinate type for the characteristic named Bore.X.
			Assert.Equal("X", bore.GetCoordinateType());
			// Type entry 1 resolves to attribute, and audit entry 1 resolves through the audit
			// column to Torque.
			Assert.Equal(WellKnownCatalogEntries.Characteristic.Type.Attribute, bore.GetCharacteristicType());
			Assert.Equal("Torque", bore.GetAuditFunction());
			// Bore.X has no group type attribute, so it is not a group.
			Assert.Equal(CharacteristicGroupType.None, bore.GetCharacteristicGroupType());
		}

		[Fact]
		public void Grouping_FindsTheGroupingParentAndShortNamesDropTheCommonPath()
		{
			var model = Connect("mem://extensions-group");
			var bore = Bore(model);
			var group = model[bore.Path.ParentPath];
			var other = new SimpleInspectionPlanEntity(PartPath + new PathElement(InspectionPlanEntity.Characteristic, "Hole"), InspectionPlanEntity.Characteristic);

			// The grouping parent is found through the lookup passed in; the group has none above
			// it.
			Assert.Same(group, bore.GetGroupingCharacteristic(path => model[path]));
			Assert.Null(group.GetGroupingCharacteristic(path => model[path]));
			Assert.Equal(CharacteristicGroupType.Logical, group.GetCharacteristicGroupType());
			// Against a sibling elsewhere or its own path, the short name is just Bore.X. Against
			// the root, the full path below it is kept.
			Assert.Equal("Bore.X", bore.GetShortCharacteristicName(new[] { bore, other }));
			Assert.Equal("Bore.X", bore.GetShortCharacteristicName(bore.Path));
			Assert.Equal("Engine/Bore/Bore.X", bore.GetShortCharacteristicName(PathInformation.Root));
		}
	}
}
