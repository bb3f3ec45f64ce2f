// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.CatalogEntry (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;
	using System.Linq;

	/// <summary>An entry of a catalogue: its key and its attribute values.</summary>
	[Serializable]
	public class CatalogEntry
	{
		private Attribute[] _Attributes = new Attribute[0];

		public short Key { get; set; }

		public Attribute[] Attributes
		{
			get => _Attributes;
			set => _Attributes = value ?? new Attribute[0];
		}

		/// <summary>The string value of the attribute with the given key, or null.</summary>
		public string GetAttributeValue(ushort key)
		{
			return _Attributes.FirstOrDefault(a => a != null && a.Key == key)?.Value;
		}

		/// <summary>The attribute values joined by " - ".</summary>
		public override string ToString()
		{
			return string.Join(" - ", _Attributes.Where(a => a != null).Select(a => a.Value ?? ""));
		}
	}
}
