/*
 * Serves as the base for inspection plan models that wrap another model. It stores the wrapped
 * model, attaches to its notifier and re-raises each of its events as this model's own through
 * overridable handlers, so subclasses can change or suppress the forwarding. Disposal detaches
 * everything that construction attached.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public abstract class DecoratedInspectionPlanModel : AbstractInspectionPlanModel, IMultiInspectionPlanModel
	{
		private bool _Disposed;

		public IAbstractInspectionPlanModel BaseModel { get; }

		public abstract IAbstractInspectionPlanModel[] ChildModels { get; }

		/// <summary>
		/// The null-conditional lets a null base model reach the check below, which throws
		/// InvalidOperationException.
		/// </summary>
		protected DecoratedInspectionPlanModel(IAbstractInspectionPlanModel baseModel) : base(baseModel?.QualityDatabaseFactory)
		{
			BaseModel = baseModel ?? throw new InvalidOperationException("Base inspection plan model can not be null!");

			// The notifier is attached here and again inside RegisterEventForwarding; Dispose
			// detaches it twice as well, so attach and detach calls stay paired.
			Notifier.AttachTo(baseModel.Notifier);
			RegisterEventForwarding(baseModel);
		}

		protected override void Dispose(bool disposing)
		{
			// Repeated calls return at once, so handlers are removed and base.Dispose runs only
			// once.
			if (_Disposed) return;

			if (disposing)
			{
				Notifier.DetachFrom(BaseModel.Notifier);
				UnregisterEventForwarding(BaseModel);
			}

			_Disposed = true;

			base.Dispose(disposing);
		}

		protected virtual void OnAttributesChanged(object sender, AttributeEventArgs e)
		{
			RaiseAttributesChanged(e);
		}

		protected virtual void OnChanged(object sender, EventArgs e)
		{
			RaiseChanged();
		}

		protected virtual void OnConnectionStateChanged(object sender, EventArgs e)
		{
			RaiseConnectionStateChanged();
		}

		protected virtual void OnComparerChanged(object sender, EventArgs e)
		{
			RaiseComparerChanged();
		}

		protected virtual void OnItemsChanged(object sender, PathEventArgs e)
		{
			RaiseItemsChanged(e);
		}

		protected virtual void OnItemsFetched(object sender, PathEventArgs e)
		{
			RaiseItemsFetched(e);
		}

		protected virtual void OnItemsFetching(object sender, PathEventArgs e)
		{
			RaiseItemsFetching(e);
		}

		protected virtual void OnCatalogsChanged(object sender, EventArgs e)
		{
			RaiseCatalogsChanged();
		}

		/// <summary>
		/// Protected so subclasses can forward events from further models; Dispose unregisters only
		/// BaseModel, so a subclass must unregister any other model it registered.
		/// </summary>
		protected void RegisterEventForwarding(IAbstractInspectionPlanModel model)
		{
			Notifier.AttachTo(model.Notifier);
			model.Changed += OnChanged;
			model.AttributesChanged += OnAttributesChanged;
			model.ItemsChanged += OnItemsChanged;
			model.ItemsFetching += OnItemsFetching;
			model.ItemsFetched += OnItemsFetched;
			model.ComparerChanged += OnComparerChanged;
			model.ConnectionStateChanged += OnConnectionStateChanged;
			model.CatalogsChanged += OnCatalogsChanged;
		}

		protected void UnregisterEventForwarding(IAbstractInspectionPlanModel model)
		{
			Notifier.DetachFrom(model.Notifier);
			model.Changed -= OnChanged;
			model.AttributesChanged -= OnAttributesChanged;
			model.ItemsChanged -= OnItemsChanged;
			model.ItemsFetching -= OnItemsFetching;
			model.ItemsFetched -= OnItemsFetched;
			model.ComparerChanged -= OnComparerChanged;
			model.ConnectionStateChanged -= OnConnectionStateChanged;
			model.CatalogsChanged -= OnCatalogsChanged;
		}
	}
}
