// Stand-in for PiWeb's DataService.Rest.PathDepthComparer (outside code), written from its callers in src/.
namespace DataService.Rest
{
	using System.Collections.Generic;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Orders paths by their depth, shallow ones first, so that parents come before their children.</summary>
	public class PathDepthComparer : IComparer<PathInformation>
	{
		public int Compare(PathInformation x, PathInformation y)
		{
			return (x?.Count ?? -1).CompareTo(y?.Count ?? -1);
		}
	}
}
