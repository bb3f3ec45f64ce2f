// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.SimpleCatalog (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;

	/// <summary>The identity of a catalogue: its uuid and name.</summary>
	[Serializable]
	public class SimpleCatalog
	{
		public Guid Uuid { get; set; }

		public string Name { get; set; }
	}
}
