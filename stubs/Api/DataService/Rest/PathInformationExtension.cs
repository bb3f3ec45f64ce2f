// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathInformationExtension (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>Helpers on sets of paths.</summary>
	public static class PathInformationExtension
	{
		/// <summary>The longest path that all given paths lie below (the root if there are none).</summary>
		public static PathInformation FindCommonParent(this IEnumerable<PathInformation> paths)
		{
			PathInformation common = null;
			foreach (var path in paths ?? Enumerable.Empty<PathInformation>())
			{
				if (path == null)
					continue;
				if (common == null)
				{
					common = path;
					continue;
				}

				var length = 0;
				while (length < common.Count && length < path.Count && common[length] == path[length])
					length++;
				if (length < common.Count)
					common = new PathInformation(common.Take(length));
			}

			return common ?? PathInformation.Root;
		}

		/// <summary>The nearest part that all given paths lie below (the common parent if it is a part).</summary>
		public static PathInformation FindCommonParentPart(this IEnumerable<PathInformation> paths)
		{
			var common = paths.FindCommonParent();
			return common.Type == InspectionPlanEntity.Part ? common : common.ParentPartPath;
		}

		/// <summary>For each path, the path itself if it is a part, else the part it belongs to.</summary>
		public static PathInformation[] FindParentParts(this IEnumerable<PathInformation> paths)
		{
			return paths
				.Where(path => path != null)
				.Select(path => path.Type == InspectionPlanEntity.Part ? path : path.ParentPartPath)
				.ToArray();
		}
	}
}
