// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.WellKnownEntityAttributes (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>
	/// The keys of attributes with a fixed meaning. The keys whose numbers src/ relies on keep them
	/// (nominal 2101, limits 2110/2111, tolerances 2112/2113, formula 2021, tolerance input 2583); the others are
	/// chosen for this stand-in so that they do not collide with those.
	/// </summary>
	public static class WellKnownEntityAttributes
	{
		public static class Part
		{
			public const ushort PartNumber = 1001;
		}

		public static class Characteristic
		{
			public const ushort CharacteristicNumber = 2001;
			public const ushort Category = 2005;
			public const ushort FeatureLocator = 2006;
			public const ushort Type = 2007;
			public const ushort GroupType = 2008;
			public const ushort Formula = 2021;
			public const ushort Decimals = 2022;
			public const ushort Nominal = 2101;
			public const ushort LowerSpecificationLimit = 2110;
			public const ushort UpperSpecificationLimit = 2111;
			public const ushort LowerTolerance = 2112;
			public const ushort UpperTolerance = 2113;
			public const ushort Desired = 2120;
			public const ushort DesiredUnit = 2142;
			public const ushort Specification = 2205;
			public const ushort AuditFunction = 2302;
			public const ushort CatalogUuid = 2410;
			public const ushort ToleranceInput = 2583;
		}

		public static class Catalog
		{
			public static class CatalogController
			{
				/// <summary>The attribute of an audit catalogue's entries that names the audit function.</summary>
				public const ushort AuditFunction = 4302;
			}
		}
	}
}
