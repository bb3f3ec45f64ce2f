/*
 * Holds per-catalog settings: the catalog id, whether the catalog can be extended, and which item
 * action to use for import messages.
 */
#region using

using System;

#endregion

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class CatalogOptions
	{
		#region constructors

		/// <summary>
		/// When not given, a catalog is extendable and the import message type is ItemsAction.Info.
		/// </summary>
		public CatalogOptions(Guid catalogGuid, bool isExtendable = true, ItemsAction messageType = ItemsAction.Info)
		{
			CatalogGuid = catalogGuid;
			IsExtendable = isExtendable;
			ImportMessageType = messageType;
		}

		#endregion

		#region properties

		public Guid CatalogGuid { get; set; }

		public bool IsExtendable { get; set; }

		public ItemsAction ImportMessageType { get; set; }

		#endregion
	}
}
