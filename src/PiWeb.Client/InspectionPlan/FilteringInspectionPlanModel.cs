using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	/// <summary>
	/// Decorator implementation of IInspectionPlanModel which filters the inspection plan entities
	/// using a <see cref="IFilter"/> implementation.
	/// </summary>
	public class FilteringInspectionPlanModel : AbstractFilteringInspectionPlanModel
	{
        #region Private fields

        private IFilter _Filter;
        private bool _Disposed;

		#endregion

		#region events

		/// <summary>
		/// Informs about a change of a <see cref="Filter"/> instance.
		/// </summary>
		public event EventHandler FilterChanged;

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the filter function which checks if an entity node should be visible in this <see cref="IInspectionPlanModel"/>.
		/// </summary>
		/// <exception cref="ArgumentException"><paramref name="value"/> can not be null.</exception>
		public IFilter Filter
		{
			get => _Filter;
			set
			{
				if (value == null)
				{
					throw new ArgumentException("value");
				}

				// Assigning the same instance neither rehooks nor refreshes.
				if (_Filter == value)
				{
					return;
				}

				// Unhook from the old filter before swapping, so its changes no longer refresh
				// this model.
				_Filter.Changed -= FilterOnChanged;
				_Filter = value;
				_Filter.Changed += FilterOnChanged;
				InvalidateRootPart();
				RaiseFilterChanged();
			}
		}

		#endregion

		#region constructors

		public FilteringInspectionPlanModel(IAbstractInspectionPlanModel baseModel, IFilter filter) : base(baseModel)
		{
			_Filter = filter ?? throw new ArgumentNullException(nameof(filter));
			_Filter.Changed += FilterOnChanged;

			InvalidateRootPart();
		}

		#endregion

		#region methods
		protected override void Dispose(bool disposing)
		{
			if (_Disposed) return;

			if (disposing)
			{
				// Unsubscribing keeps the filter's Changed event from referencing this model after
				// disposal.
				_Filter.Changed -= FilterOnChanged;
				FilterChanged = null;
		    }

			_Disposed = true;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Every single-entity check is bracketed by Begin/EndFilterOperation on the current
		/// filter.
		/// </summary>
		protected override bool IsVisible(IInspectionPlanEntity entity)
		{
			Filter.BeginFilterOperation();
			var visible = Filter.IsDirectMatch(entity);
			Filter.EndFilterOperation();
			return visible;
		}


		/// <summary>
		/// Takes the root from the filter and marks the generic root and the connection's root part
		/// dirty. ItemsFetched is then raised for the connection root, or for the generic root when
		/// there is no connection.
		/// </summary>
		private void InvalidateRootPart()
		{
			RootPart = Filter.Root;
			MarkDirty(PathInformation.Root);

			var rootPart = BaseModel.Connection != null && BaseModel.Connection.RootPart != null
				? BaseModel.Connection.RootPart : PathInformation.Root;
			MarkDirty(rootPart);

			OnItemsFetched(new PathEventArgs(rootPart));
		}

		private void FilterOnChanged(object sender, EventArgs e)
		{
			InvalidateRootPart();
		}

		private void RaiseFilterChanged()
		{
			FilterChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
