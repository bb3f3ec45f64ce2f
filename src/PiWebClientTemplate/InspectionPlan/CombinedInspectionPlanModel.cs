/*
 * Puts an offline overlay model on top of a base model. Entity lookups and child and descendant
 * queries ask both models and merge the results by path: the overlay's attributes are written over
 * a copy of the base entity, and entities only the overlay knows are added. Connection, catalogs,
 * configuration, comparer, history and fetching all go to the base model alone. The constructor
 * can forward the overlay's events and attaches the notifier to the base's notifier; Dispose
 * undoes both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class CombinedInspectionPlanModel : DecoratedInspectionPlanModel
	{
		#region fields

		private bool _Disposed;

		#endregion

		#region constructors

		/// <summary>
		/// Throws InvalidOperationException when either model is null.
		/// </summary>
		public CombinedInspectionPlanModel(IAbstractInspectionPlanModel baseModel, OfflineInspectionPlanModel overlayModel, bool redirectOfflineModelEvents = true)
			: base(baseModel)
		{
			if (baseModel == null)
			{
				throw new InvalidOperationException("Base inspection plan model can not be null!");
			}

			if (overlayModel == null)
			{
				throw new InvalidOperationException("Overlay inspection plan model can not be null!");
			}

			OverlayModel = overlayModel;

			// When redirectOfflineModelEvents is false, changes made in the overlay do not raise
			// events on this model.
			if (redirectOfflineModelEvents)
			{
				OverlayModel.Changed += OnChildModelChanged;
				OverlayModel.AttributesChanged += OnAttributesChanged;
				OverlayModel.ItemsChanged += OnItemsChanged;
			}

			// Base comes first and the overlay second.
			ChildModels = new IAbstractInspectionPlanModel[] { BaseModel, OverlayModel };

			// Progress notifications are taken from the base model only.
			Notifier.AttachTo(baseModel.Notifier);
		}

		#endregion

		#region properties

		/// <summary>
		/// Each lookup queries both models and merges the two results. See MergeItems.
		/// </summary>
		public override IInspectionPlanEntity this[PathInformation path] => MergeItems(BaseModel[path], OverlayModel[path]);

		public override IInspectionPlanEntity this[PathInformation path, DateTime date] => MergeItems(BaseModel[path, date], OverlayModel[path, date]);

		public override IInspectionPlanEntity this[Guid uuid] => MergeItems(BaseModel[uuid], OverlayModel[uuid]);

		public override IInspectionPlanEntity this[Guid uuid, DateTime date] => MergeItems(BaseModel[uuid, date], OverlayModel[uuid, date]);

		public override ServiceInformation ServiceInformation => BaseModel.ServiceInformation;

		public override Api.Common.Data.InterfaceVersionRange InterfaceVersionRange => BaseModel.InterfaceVersionRange;

		public override Api.DataService.Rest.Configuration Configuration => BaseModel.Configuration;

		public override CatalogCollection Catalogs => BaseModel.Catalogs;

		/// <summary>
		/// The comparer lives on the base model, and the array MergeItems also sorts with it.
		/// </summary>
		public override InspectionPlanEntityComparer Comparer { get => BaseModel.Comparer; set => BaseModel.Comparer = value; }

		public override bool UseHistory { get => BaseModel.UseHistory; set => BaseModel.UseHistory = value; }

		public override DatabaseConnection Connection => BaseModel.Connection;

		public override bool IsConnected => BaseModel.IsConnected;

		public override RawDataModel RawDataModel => BaseModel.RawDataModel;

		public OfflineInspectionPlanModel OverlayModel { get; }

		public override IAbstractInspectionPlanModel[] ChildModels { get; }

		#endregion

		#region methods

		public override void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler)
		{
			BaseModel.Connect(connection, loginRequestHandler);
		}

		public override void Disconnect()
		{
			BaseModel.Disconnect();
		}

		public override bool IsCurrent(PathInformation path, uint version, DateTime timeStamp)
		{
			return BaseModel.IsCurrent(path, version, timeStamp);
		}

		/// <summary>
		/// The overlay is queried synchronously once the base result has arrived.
		/// </summary>
		public override async Task<IInspectionPlanEntity[]> GetChildrenAsync(PathInformation parentPath, bool sorted)
		{
			IInspectionPlanEntity[] baseItems = await BaseModel.GetChildrenAsync(parentPath, sorted).ConfigureAwait(false);
			IInspectionPlanEntity[] overlayItems = OverlayModel.GetChildren(parentPath, sorted);

			return MergeItems(baseItems, overlayItems, sorted);
		}

		public override IInspectionPlanEntity[] GetChildren(PathInformation parentPath, bool sorted)
		{
			IInspectionPlanEntity[] baseItems = BaseModel.GetChildren(parentPath, sorted);
			IInspectionPlanEntity[] overlayItems = OverlayModel.GetChildren(parentPath, sorted);

			return MergeItems(baseItems, overlayItems, sorted);
		}

		/// <summary>
		/// The overlay is asked first. The base model is asked only when the overlay reports no
		/// children.
		/// </summary>
		public override InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath)
		{
			var result = OverlayModel.HasChildren(parentPath);
			if (result == InspectionPlanEntityChildrenState.HasNoChildren)
			{
				result = BaseModel.HasChildren(parentPath);
			}

			return result;
		}

		/// <summary>
		/// Both sequences are turned into arrays and merged by path, so an entity found in both,
		/// including the parent when includeParent is set, comes out once.
		/// </summary>
		public override IEnumerable<IInspectionPlanEntity> EnumerateDescendants(PathInformation parentPath, EnumerationMode mode, bool sorted, bool includeParent = false)
		{
			IInspectionPlanEntity[] baseItems = BaseModel.EnumerateDescendants(parentPath, mode, sorted, includeParent).ToArray();
			IInspectionPlanEntity[] overlayItems = OverlayModel.EnumerateDescendants(parentPath, mode, sorted, includeParent).ToArray();

			return MergeItems(baseItems, overlayItems, sorted);
		}

		/// <summary>
		/// If one side is missing, the other is returned as it is. If both exist, a new
		/// SimpleInspectionPlanEntity is built from the base entity and every overlay attribute is
		/// written onto it, so an overlay value wins for the same key.
		/// </summary>
		private IInspectionPlanEntity MergeItems(IInspectionPlanEntity baseEntity, IInspectionPlanEntity overlayEntity)
		{
			if (baseEntity == null)
			{
				return overlayEntity;
			}

			if (overlayEntity == null)
			{
				return baseEntity;
			}

			var mergedItem = new SimpleInspectionPlanEntity(baseEntity);

			foreach (var attribute in overlayEntity.GetAllAttributes())
			{
				mergedItem[attribute.Key] = attribute.Value;
			}

			return mergedItem;
		}

		/// <summary>
		/// An empty overlay returns the base array unchanged, in its original order. Otherwise,
		/// paths are merged through a dictionary: base [/a, /b] with overlay [/b, /c] gives /a from
		/// the base, /b merged and /c from the overlay. The result is sorted only when sorted is
		/// true.
		/// </summary>
		private IInspectionPlanEntity[] MergeItems(IInspectionPlanEntity[] baseItems, IInspectionPlanEntity[] overlayItems, bool sorted)
		{
			if (overlayItems.Length == 0)
			{
				return baseItems;
			}

			var mergedItems = new Dictionary<PathInformation, IInspectionPlanEntity>();

			foreach (var entity in baseItems)
			{
				mergedItems[entity.Path] = entity;
			}

			foreach (var overlayEntity in overlayItems)
			{
				mergedItems.TryGetValue(overlayEntity.Path, out var baseEntity);
				mergedItems[overlayEntity.Path] = MergeItems(baseEntity, overlayEntity);
			}

			var mergedEntities = mergedItems.Values.ToArray();
			if (sorted)
			{
				Array.Sort(mergedEntities, Comparer);
			}

			return mergedEntities;
		}

		public override void FetchAll(CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths)
		{
			BaseModel.FetchAll(e, recursive, paths);
		}

		public override void FetchHistory(IEnumerable<PathInformation> paths)
		{
			BaseModel.FetchHistory(paths);
		}

		public override Task RefreshCatalogues()
		{
			return BaseModel.RefreshCatalogues();
		}

		/// <summary>
		/// Searches depth-first through nested IMultiInspectionPlanModel children and returns the
		/// first combined model found, or null.
		/// </summary>
		public static CombinedInspectionPlanModel FindCombinedInspectionPlanModel(IAbstractInspectionPlanModel model)
		{
			if (model is CombinedInspectionPlanModel combinedModel)
			{
				return combinedModel;
			}

			if (!(model is IMultiInspectionPlanModel multiModel))
			{
				return null;
			}

			foreach (var childModel in multiModel.ChildModels)
			{
				combinedModel = FindCombinedInspectionPlanModel(childModel);

				if (combinedModel != null)
				{
					return combinedModel;
				}
			}

			return null;
		}

		/// <summary>
		/// True only for paths that the overlay has and the base does not.
		/// </summary>
		public bool IsOverlayEntity(PathInformation path)
		{
			return BaseModel[path] == null && OverlayModel[path] != null;
		}

		/// <summary>
		/// Re-raises the overlay's Changed event as this model's own change.
		/// </summary>
		private void OnChildModelChanged(object sender, EventArgs e)
		{
			RaiseChanged();
		}

		#endregion

		/// <summary>
		/// _Disposed makes repeated calls do nothing. Notifier and events are detached only when
		/// disposing, and base.Dispose runs once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_Disposed)
			{
				return;
			}

			if (disposing)
			{
				Notifier?.DetachFrom(BaseModel.Notifier);
				OverlayModel.Changed -= OnChildModelChanged;
				OverlayModel.AttributesChanged -= OnAttributesChanged;
				OverlayModel.ItemsChanged -= OnItemsChanged;
			}

			_Disposed = true;
			base.Dispose(disposing);
		}
	}
}
