// Stand-in for PiWeb's DataService.Soap.Attribute (outside code), written from its callers in src/.
namespace DataService.Soap
{
	/// <summary>The XML form of an attribute: key and string value.</summary>
	public class Attribute
	{
		public ushort Key { get; set; }

		public string Value { get; set; }
	}
}
