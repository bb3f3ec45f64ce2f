namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawDataService.Rest
{
	#region using

	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

	#endregion

	/// <summary>
	/// Selects the raw data of a set of target entities.
	/// </summary>
	public class RawDataQuery
	{
		public RawDataQuery(RawDataTargetEntity[] targets)
		{
			Targets = targets ?? throw new ArgumentNullException(nameof(targets));
		}

		/// <summary>
		/// The entities whose raw data is asked for.
		/// </summary>
		public RawDataTargetEntity[] Targets { get; }
	}
}
