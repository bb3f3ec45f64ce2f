/*
 * Turns a raw attribute into a typed value according to its definition. Catalog definitions give a
 * catalog entry looked up by a short key. Plain definitions give a string, a local DateTime, a
 * double or an int by their type. Null comes back when the attribute is null, the definition is
 * neither kind, the type has no case, or the raw value does not parse.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using System;
	using Api.DataService.Rest;
	using Attribute = Api.DataService.Rest.Attribute;
	using AttributeType = Api.DataService.Rest.AttributeType;

	public static class AbstractAttributeDefinitionExtensions
	{
		public static object GetParsedAttributeValue(this AbstractAttributeDefinition attributeDefinition, CatalogCollection catalogs, Attribute attribute)
		{
			if (attribute == null) return null;

			var catalogAttributeDefinition = attributeDefinition as CatalogAttributeDefinition;
			if (catalogAttributeDefinition != null)
			{
				// A raw value that does not parse as a short falls back to key 0, so a catalog
				// lookup still happens.
				var entryKey = attribute.TryGetRawValue(out short parsed) ? parsed : (short)0;
				return ParseCatalogAttributeDefinition(catalogAttributeDefinition, catalogs, entryKey);
			}

			var simpleAttributeDefinition = attributeDefinition as AttributeDefinition;
			if (simpleAttributeDefinition != null)
			{
				switch (simpleAttributeDefinition.Type)
				{
					case AttributeType.AlphaNumeric:
						{
							if (attribute.TryGetRawValue(out string value))
							{
								return value;
							}
						}
						break;
					case AttributeType.DateTime:
						{
							if (attribute.TryGetRawValue(out DateTime value))
							{
								// Only UTC values are shifted to local time; Local and Unspecified
								// values are returned as they are.
								if (value.Kind == DateTimeKind.Utc)
									value = value.ToLocalTime();

								return value;
							}
						}
						break;
					case AttributeType.Float:
						{
							if (attribute.TryGetRawValue(out double value))
							{
								return value;
							}
						}
						break;
					case AttributeType.Integer:
						{
							if (attribute.TryGetRawValue(out int value))
							{
								return value;
							}
						}
						break;
				}
			}

			return null;
		}

		static object ParseCatalogAttributeDefinition(CatalogAttributeDefinition catalogAttributeDefinition, CatalogCollection catalogs, short entryKey)
		{
			var catalog = catalogs[catalogAttributeDefinition.Catalog];
			// When the collection yields no catalog, a bare entry holding only the key is
			// returned, so callers still see which key was stored.
			if (catalog == null)
			{
				return new CatalogEntry { Key = entryKey };
			}

			return catalog[entryKey];
		}
	}
}
