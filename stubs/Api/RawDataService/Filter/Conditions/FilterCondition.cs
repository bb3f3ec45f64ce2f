// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions.FilterCondition (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

	/// <summary>A condition the server applies to the raw data it lists: only files that match are returned.</summary>
	public class FilterCondition
	{
		private readonly Func<RawDataInformation, bool> _Predicate;

		public FilterCondition(Func<RawDataInformation, bool> predicate)
		{
			_Predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
		}

		public bool IsMatch(RawDataInformation info)
		{
			return info != null && _Predicate(info);
		}
	}
}
