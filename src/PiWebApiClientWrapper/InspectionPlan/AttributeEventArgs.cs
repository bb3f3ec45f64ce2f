/*
 * Event data listing changed attribute keys; a null array becomes empty, so Keys is never null.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using System;

	public class AttributeEventArgs : EventArgs
	{
		public AttributeEventArgs(params ushort[] keys)
		{
			Keys = keys ?? new ushort[] { };
		}
		public ushort[] Keys { get; private set; }

		public static readonly AttributeEventArgs Empty = new AttributeEventArgs(null);
	}
}
