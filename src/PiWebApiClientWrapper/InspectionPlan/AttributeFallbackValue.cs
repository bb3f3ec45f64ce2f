/*
 * Holds a fallback string value for an attribute key, with flags for whether it is active and
 * whether it is a catalog entry number.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using System.Globalization;

	public class AttributeFallbackValue
	{
		private string _Value;

		public AttributeFallbackValue(ushort key, string value, bool isActive = true, bool isCatalogEntryNumber = false)
		{
			Key = key;
			Value = value;
			IsActive = isActive;
			IsCatalogEntryNumber = isCatalogEntryNumber;
		}

		public ushort Key { get; set; }

		public string Value
		{
			get => _Value;
			// Value must not be null: calling ToString on null throws, and the constructor goes
			// through this setter too.
			set => _Value = value.ToString(CultureInfo.InvariantCulture);
		}

		public bool IsActive { get; set; }

		public bool IsCatalogEntryNumber { get; set; }
	}
}
