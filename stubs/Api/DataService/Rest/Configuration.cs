// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;
	using System.Linq;

	/// <summary>The server's configuration: the attribute definitions of parts and characteristics and the versioning.</summary>
	[Serializable]
	public class Configuration
	{
		private AbstractAttributeDefinition[] _PartAttributes = new AbstractAttributeDefinition[0];
		private AbstractAttributeDefinition[] _CharacteristicAttributes = new AbstractAttributeDefinition[0];

		public VersioningType VersioningType { get; set; }

		public AbstractAttributeDefinition[] PartAttributes
		{
			get => _PartAttributes;
			set => _PartAttributes = value ?? new AbstractAttributeDefinition[0];
		}

		public AbstractAttributeDefinition[] CharacteristicAttributes
		{
			get => _CharacteristicAttributes;
			set => _CharacteristicAttributes = value ?? new AbstractAttributeDefinition[0];
		}

		/// <summary>The definition of the key for the given kind of entity, or null.</summary>
		public AbstractAttributeDefinition GetDefinition(Entity entity, ushort key)
		{
			var definitions = entity == Entity.Part ? _PartAttributes : _CharacteristicAttributes;
			return definitions.FirstOrDefault(d => d != null && d.Key == key);
		}

		/// <summary>The definition of the key among the part's, then the characteristic's attributes, or null.</summary>
		public AbstractAttributeDefinition GetDefinition(ushort key)
		{
			return GetDefinition(Entity.Part, key) ?? GetDefinition(Entity.Characteristic, key);
		}

		public bool IsCharacteristicKey(ushort key)
		{
			return GetDefinition(Entity.Characteristic, key) != null;
		}
	}
}
