// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Metrology.Attributes.AttributeValueProvider (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Attributes
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>An <see cref="IAttributeValueProvider"/> that reads the values through a function.</summary>
	public class AttributeValueProvider : IAttributeValueProvider
	{
		private readonly Func<ushort, object> _GetValue;

		public AttributeValueProvider(Func<ushort, object> getValue)
		{
			_GetValue = getValue ?? throw new ArgumentNullException(nameof(getValue));
		}

		public object GetAttributeValue(ushort attributeKey)
		{
			return _GetValue(attributeKey);
		}

		public object GetCatalogEntryAttributeValue(ushort attributeKey, ushort catalogColumnKey)
		{
			return (_GetValue(attributeKey) as CatalogEntry)?.GetAttributeValue(catalogColumnKey);
		}
	}
}
