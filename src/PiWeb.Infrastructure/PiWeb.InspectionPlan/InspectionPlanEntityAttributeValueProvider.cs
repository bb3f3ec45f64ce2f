/*
 * Exposes an inspection plan entity's attribute values through IAttributeValueProvider by passing
 * both lookups to an AttributeValueProvider, built over a function that calls the entity's
 * GetValue or returns null when the entity is null.
 */
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class InspectionPlanEntityAttributeValueProvider : IAttributeValueProvider
	{
		public InspectionPlanEntityAttributeValueProvider(IInspectionPlanEntity entity)
		{
			_AttributeValueProvider = new AttributeValueProvider(key => entity?.GetValue(key));
		}

		private readonly IAttributeValueProvider _AttributeValueProvider;

		public object GetAttributeValue(ushort attributeKey)
		{
			return _AttributeValueProvider.GetAttributeValue(attributeKey);
		}

		public object GetCatalogEntryAttributeValue(ushort attributeKey, ushort catalogColumnKey)
		{
			return _AttributeValueProvider.GetCatalogEntryAttributeValue(attributeKey, catalogColumnKey);
		}
	}
}
