// Stand-in for PiWeb's RawDataService.Rest.RawDataQuery (outside code), written from its callers in src/.
namespace RawDataService.Rest
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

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
