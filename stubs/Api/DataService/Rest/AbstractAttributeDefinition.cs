// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.AbstractAttributeDefinition (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;

	/// <summary>The definition of an attribute in the configuration: its key and description.</summary>
	[Serializable]
	public abstract class AbstractAttributeDefinition
	{
		public ushort Key { get; set; }

		public string Description { get; set; }

		/// <summary>Attributes whose description starts with a dot are internal and not shown.</summary>
		public bool IsVisible()
		{
			return Description == null || !Description.StartsWith(".", StringComparison.Ordinal);
		}

		public override string ToString()
		{
			return $"{Key} ({Description})";
		}
	}
}
