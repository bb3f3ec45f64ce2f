// Stand-in for PiWeb's DataService.Rest.PathInformationComparer (outside code), written from its callers in src/.
namespace DataService.Rest
{
	using System.Collections.Generic;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Compares paths element by element.</summary>
	public class PathInformationComparer : IEqualityComparer<PathInformation>
	{
		public static readonly PathInformationComparer Default = new PathInformationComparer();

		public bool Equals(PathInformation x, PathInformation y)
		{
			return x == y;
		}

		public int GetHashCode(PathInformation path)
		{
			return path?.GetHashCode() ?? 0;
		}
	}
}
