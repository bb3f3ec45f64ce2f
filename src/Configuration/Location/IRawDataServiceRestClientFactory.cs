namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location
{
	#region using

	using System;
	using RawDataService.Rest;

	#endregion

	/// <summary>
	/// Factory for RawDataServiceRestClient
	/// </summary>
	public interface IRawDataServiceRestClientFactory : IDisposable
	{
		/// <summary>
		/// Returns a implementation independent interface of a
		/// raw data service client
		/// </summary>
		/// <returns>the client</returns>
		IInternalRawDataServiceRestClient GetRawDataServiceRestClient();
	}
}
