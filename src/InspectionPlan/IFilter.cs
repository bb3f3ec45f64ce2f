namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region using

	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	#endregion

	/// <summary>
	/// A filter which can be used to limit the shown objects.
	/// </summary>
	public interface IFilter
	{
		/// <summary>
		/// Raised when the filter changes; IsDirectMatch results taken before this event may no
		/// longer hold.
		/// </summary>
		event EventHandler<EventArgs> Changed;

		/// <summary>
		/// The scope of this filter.
		/// </summary>
		PathInformation Root
		{
			get;
		}

		/// <summary>
		/// Same as begin scope, but should be used for performance optimization.
		/// </summary>
		void BeginFilterOperation();

		/// <summary>
		/// Same as end scope, but should be used for performance optimization.
		/// </summary>
		void EndFilterOperation();

		/// <summary>
		/// Determines whether the entity matches this filter.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns><c>true</c> if this filter specifically includes <paramref name="entity" />; otherwise <c>false</c></returns>
		bool IsDirectMatch( IInspectionPlanEntity entity );
	}
}
