// Stand-in for PiWeb's DataService.Converters.ConfigurationExtension (outside code), written from its callers in src/.
namespace DataService.Converters
{
	using System.Linq;
	using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Converts the configuration and its attribute definitions between their REST and XML forms.</summary>
	public static class ConfigurationExtension
	{
		public static Soap.Configuration ToSoap(this Rest.Configuration configuration)
		{
			if (configuration == null)
				return null;
			return new Soap.Configuration
			{
				VersioningType = configuration.VersioningType,
				PartAttributes = configuration.PartAttributes.Select(ToSoap).ToArray(),
				CharacteristicAttributes = configuration.CharacteristicAttributes.Select(ToSoap).ToArray()
			};
		}

		public static Rest.Configuration ToRest(this Soap.Configuration configuration)
		{
			if (configuration == null)
				return null;
			return new Rest.Configuration
			{
				VersioningType = configuration.VersioningType,
				PartAttributes = configuration.PartAttributes?.Select(ToRest).ToArray(),
				CharacteristicAttributes = configuration.CharacteristicAttributes?.Select(ToRest).ToArray()
			};
		}

		private static Soap.AbstractAttributeDefinition ToSoap(Rest.AbstractAttributeDefinition definition)
		{
			if (definition is Rest.CatalogAttributeDefinition catalogDefinition)
				return new Soap.CatalogAttributeDefinition { Key = definition.Key, Description = definition.Description, Catalog = catalogDefinition.Catalog };

			var simple = (Rest.AttributeDefinition)definition;
			return new Soap.AttributeDefinition { Key = simple.Key, Description = simple.Description, Type = simple.Type, Length = simple.Length, LengthSpecified = simple.LengthSpecified };
		}

		private static Rest.AbstractAttributeDefinition ToRest(Soap.AbstractAttributeDefinition definition)
		{
			if (definition is Soap.CatalogAttributeDefinition catalogDefinition)
				return new Rest.CatalogAttributeDefinition { Key = definition.Key, Description = definition.Description, Catalog = catalogDefinition.Catalog };

			var simple = (Soap.AttributeDefinition)definition;
			return new Rest.AttributeDefinition { Key = simple.Key, Description = simple.Description, Type = simple.Type, Length = simple.Length, LengthSpecified = simple.LengthSpecified };
		}
	}
}
