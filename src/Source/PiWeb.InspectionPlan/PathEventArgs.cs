/*
 * Event data carrying one or more inspection plan paths: a single path becomes a one-element
 * array, and a sequence is copied into an array at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class PathEventArgs : EventArgs
	{
		public PathEventArgs(PathInformation path)
		{
			Paths = new[]
			{
				path
			};
		}

		public PathEventArgs(IEnumerable<PathInformation> paths)
		{
			Paths = paths.ToArray();
		}

		public PathInformation[] Paths { get; }
	}
}
