// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.InspectionPlanBase (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;
	using System.Linq;

	/// <summary>The common data of a part or characteristic as the server sends and receives it.</summary>
	[Serializable]
	public abstract class InspectionPlanBase
	{
		private Attribute[] _Attributes = new Attribute[0];

		public Guid Uuid { get; set; }

		public PathInformation Path { get; set; }

		public Attribute[] Attributes
		{
			get => _Attributes;
			set => _Attributes = value ?? new Attribute[0];
		}

		public string Comment { get; set; }

		public uint Version { get; set; }

		public DateTime Timestamp { get; set; }

		/// <summary>The string value of the attribute with the given key (null if missing); setting null removes it.</summary>
		public string this[ushort key]
		{
			get => GetAttribute(key)?.Value;
			set
			{
				var others = _Attributes.Where(a => a != null && a.Key != key);
				_Attributes = value == null ? others.ToArray() : others.Concat(new[] { new Attribute(key, value) }).ToArray();
			}
		}

		/// <summary>The attribute with the given key, or null.</summary>
		public Attribute GetAttribute(ushort key)
		{
			return _Attributes.FirstOrDefault(a => a != null && a.Key == key);
		}

		public override string ToString()
		{
			return $"{GetType().Name} {Path} ({Uuid})";
		}
	}
}
