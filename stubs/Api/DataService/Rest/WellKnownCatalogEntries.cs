// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.WellKnownCatalogEntries (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>The keys and positions of catalogue entries with a fixed meaning.</summary>
	public static class WellKnownCatalogEntries
	{
		public static class Characteristic
		{
			/// <summary>The entry keys of the characteristic type catalogue.</summary>
			public enum Type
			{
				Unknown = -1,
				Measurement = 0,
				Attribute = 1
			}

			/// <summary>The positions of the entries of the tolerance input catalogue (the first is "not defined").</summary>
			public enum ToleranceInput
			{
				NotDefined = 0,
				ManualToleranceInput = 1
			}
		}
	}
}
