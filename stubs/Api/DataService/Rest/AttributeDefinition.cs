// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.AttributeDefinition (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;

	/// <summary>The definition of a simple attribute: its value type and, if <see cref="LengthSpecified"/>, its maximum length.</summary>
	[Serializable]
	public class AttributeDefinition : AbstractAttributeDefinition
	{
		public AttributeType Type { get; set; }

		public ushort Length { get; set; }

		public bool LengthSpecified { get; set; }
	}
}
