// Stand-in for PiWeb's DataService.Soap.Configuration and its attribute definitions (outside code), written from its callers in src/.
namespace DataService.Soap
{
	using System;
	using System.Xml.Serialization;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>The XML form of the server's configuration.</summary>
	public class Configuration
	{
		public VersioningType VersioningType { get; set; }

		public AbstractAttributeDefinition[] PartAttributes { get; set; }

		public AbstractAttributeDefinition[] CharacteristicAttributes { get; set; }
	}

	/// <summary>The XML form of an attribute definition.</summary>
	[XmlInclude(typeof(AttributeDefinition))]
	[XmlInclude(typeof(CatalogAttributeDefinition))]
	public abstract class AbstractAttributeDefinition
	{
		public ushort Key { get; set; }

		public string Description { get; set; }
	}

	/// <summary>The XML form of a simple attribute definition.</summary>
	public class AttributeDefinition : AbstractAttributeDefinition
	{
		public AttributeType Type { get; set; }

		public ushort Length { get; set; }

		public bool LengthSpecified { get; set; }
	}

	/// <summary>The XML form of a catalogue attribute definition.</summary>
	public class CatalogAttributeDefinition : AbstractAttributeDefinition
	{
		public Guid Catalog { get; set; }
	}
}
