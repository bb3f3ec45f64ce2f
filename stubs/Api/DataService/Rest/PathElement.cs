// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathElement (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;

	/// <summary>One element of an inspection plan path: a part or a characteristic with its name.</summary>
	[Serializable]
	public sealed class PathElement : IEquatable<PathElement>
	{
		public PathElement(InspectionPlanEntity type, string value)
		{
			Type = type;
			Value = value ?? "";
		}

		public InspectionPlanEntity Type { get; }

		public string Value { get; }

		public bool Equals(PathElement other)
		{
			return !ReferenceEquals(other, null) && Type == other.Type && string.Equals(Value, other.Value, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as PathElement);
		}

		public override int GetHashCode()
		{
			return ((int)Type * 397) ^ StringComparer.Ordinal.GetHashCode(Value);
		}

		public static bool operator ==(PathElement a, PathElement b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(PathElement a, PathElement b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return Type == InspectionPlanEntity.Part ? Value + "/" : Value;
		}
	}
}
