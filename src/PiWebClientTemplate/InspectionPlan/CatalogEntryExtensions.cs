/*
 * Builds display text for a catalog entry from the attributes that are visible, and reads a
 * 0-based color index from attribute 2902.
 */
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public static class CatalogEntryExtensions
	{
		#region methods

		/// <summary>
		/// Returns "" when the entry, its attributes or the definitions are missing. A single
		/// attribute returns its own text.
		/// </summary>
		public static string GetDescription(this CatalogEntry entry, AttributeDefinition[] catalogAttributes)
		{
			if (entry?.Attributes == null || catalogAttributes == null)
			{
				return "";
			}

			if (entry.Attributes.Length == 1)
			{
				return entry.Attributes[0].GetDescription(catalogAttributes);
			}

			// With several attributes, the visible values are joined with " - ". If every value
			// equals the first, only the first visible value is returned, so two attributes both
			// valued A give "A" instead of "A - A". With zero attributes, the joined text is "".
			bool hasSameValue = true;
			var sb = new StringBuilder();

			foreach (Attribute attribute in entry.Attributes)
			{
				if (attribute.IsVisible(catalogAttributes))
				{
					if (sb.Length > 0)
					{
						sb.Append(" - ");
					}

					sb.Append(attribute.Value);
				}

				hasSameValue &= attribute.Value == entry.Attributes[0].Value;
			}

			return hasSameValue && entry.Attributes?.Length > 0 ? entry.Attributes.FirstOrDefault(x => x.IsVisible(catalogAttributes))?.GetDescription(catalogAttributes) ?? "" : sb.ToString();
		}

		/// <summary>
		/// An attribute counts as visible when its value is not blank and it either has no matching
		/// definition or its definition reports visible.
		/// </summary>
		private static bool IsVisible(this Attribute attribute, System.Collections.Generic.IEnumerable<AttributeDefinition> catalogAttributes)
		{
			AttributeDefinition column = catalogAttributes.FirstOrDefault(catalogColumn => catalogColumn.Key == attribute.Key);
			return attribute.Value.Trim().Length > 0 && (column == null || column.IsVisible());
		}

		private static string GetDescription(this Attribute attribute, System.Collections.Generic.IEnumerable<AttributeDefinition> catalogAttributes)
		{
			if (!attribute.IsVisible(catalogAttributes))
			{
				return "";
			}

			return attribute.Value ?? "";
		}
		
		/// <summary>
		/// Attribute 2902 is read as a 1-based number and returned 0-based, so "3" gives 2. A
		/// missing value, text that is not a number, or a value below 1 gives null.
		/// </summary>
		public static int? GetColorIndex(this CatalogEntry entry)
		{
			var colorIndexString = entry.GetAttributeValue(2902);
			if (colorIndexString == null)
			{
				return null;
			}

			if (!int.TryParse(colorIndexString, out var colorIndex))
			{
				return null;
			}

			if(colorIndex < 1)
			{
				return null;
			}

			return colorIndex - 1;
		}

		#endregion
	}
}
