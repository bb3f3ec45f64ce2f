// Stand-in for PiWeb's DataService.Rest.PathElementComparer (outside code), written from its callers in src/.
namespace DataService.Rest
{
	using System;
	using System.Collections.Generic;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Compares path elements by type and name.</summary>
	public class PathElementComparer : IEqualityComparer<PathElement>
	{
		public bool Equals(PathElement x, PathElement y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null)
				return false;
			return x.Type == y.Type && string.Equals(x.Value, y.Value, StringComparison.Ordinal);
		}

		public int GetHashCode(PathElement element)
		{
			return element?.GetHashCode() ?? 0;
		}
	}
}
