// Stand-in for PiWeb's DataService.Rest.ConfigurationComparer (outside code), written from its callers in src/.
namespace DataService.Rest
{
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Compares two configurations: the same versioning and the same attribute definitions.</summary>
	public class ConfigurationComparer : IEqualityComparer<Configuration>
	{
		public static readonly ConfigurationComparer Default = new ConfigurationComparer();

		public bool Equals(Configuration x, Configuration y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null || x.VersioningType != y.VersioningType)
				return false;
			return AreEqual(x.PartAttributes, y.PartAttributes) && AreEqual(x.CharacteristicAttributes, y.CharacteristicAttributes);
		}

		public int GetHashCode(Configuration configuration)
		{
			return configuration == null ? 0 : configuration.PartAttributes.Length * 31 + configuration.CharacteristicAttributes.Length;
		}

		private static bool AreEqual(AbstractAttributeDefinition[] x, AbstractAttributeDefinition[] y)
		{
			return x.Length == y.Length && x.All(definition => AreEqual(definition, y.FirstOrDefault(other => other.Key == definition.Key)));
		}

		private static bool AreEqual(AbstractAttributeDefinition x, AbstractAttributeDefinition y)
		{
			if (y == null || x.GetType() != y.GetType() || x.Description != y.Description)
				return false;
			if (x is AttributeDefinition simple)
			{
				var other = (AttributeDefinition)y;
				return simple.Type == other.Type && simple.LengthSpecified == other.LengthSpecified && simple.Length == other.Length;
			}

			return ((CatalogAttributeDefinition)x).Catalog == ((CatalogAttributeDefinition)y).Catalog;
		}
	}
}
