/*
 * Carries the affected raw data target and the kind of change to event handlers; both values are
 * fixed in the constructor and read-only afterwards.
 */
using System;

using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
	public class RawDataChangedEventArgs : EventArgs
	{
		#region Constructors

		public RawDataChangedEventArgs(RawDataTargetEntity entity, RawDataChangeType change)
		{
			this.Entity = entity;
			this.Change = change;
		}

		#endregion

		#region Properties

		public RawDataTargetEntity Entity { get; }
		public RawDataChangeType Change { get; }

		#endregion
	}
}
