/*
 * Base class for inspection plan models. It declares abstract members for lookups by path or UUID
 * (optionally at a date), connection state, catalogs, child and descendant queries, and fetching.
 * It also owns the model's events and the protected Raise methods subclasses use to fire them with
 * the model as sender. The factory is required at construction, and a Notifier is created per
 * model. Reconnect reuses the current Connection, and Dispose only sets a flag that subclasses
 * build on.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Threading.Tasks;
	using Api.Common.Client;
	using Api.Common.Data;
	using Api.DataService.Rest;
	using Common.ProgressNotification;
	using Connection.Models;
	using RawData;

	public abstract class AbstractInspectionPlanModel : IAbstractInspectionPlanModel, IDisposable
	{
		/// <summary>
		/// Created once per model and exposed read-only through Notifier; subclasses use it
		/// directly.
		/// </summary>
		readonly protected Notifier NotifierInstance = new Notifier();

		protected AbstractInspectionPlanModel(IQualityDatabaseFactory factory)
		{
			// A null factory throws ArgumentNullException, so QualityDatabaseFactory is never
			// null.
			QualityDatabaseFactory = factory ?? throw new ArgumentNullException(nameof(factory));
		}

		/// <summary>
		/// Each event fires only through its matching Raise method below, which invokes handlers
		/// synchronously on the calling thread.
		/// </summary>
		public event EventHandler<EventArgs> ConnectionStateChanged;
		public event EventHandler<EventArgs> Changed;
		public event EventHandler<PathEventArgs> ItemsChanged;
		public event EventHandler<PathEventArgs> ItemsFetching;
		public event EventHandler<PathEventArgs> ItemsFetched;
		public event EventHandler<AttributeEventArgs> AttributesChanged;
		public event EventHandler<EventArgs> ComparerChanged;
		public event EventHandler<EventArgs> CatalogsChanged;

		public IQualityDatabaseFactory QualityDatabaseFactory { get; }
		public INotifier Notifier => NotifierInstance;
		public abstract IInspectionPlanEntity this[PathInformation path] { get; }
		public abstract IInspectionPlanEntity this[PathInformation path, DateTime date] { get; }
		public abstract IInspectionPlanEntity this[Guid uuid] { get; }
		public abstract IInspectionPlanEntity this[Guid uuid, DateTime date] { get; }
		public abstract DatabaseConnection Connection { get; }
		public abstract bool IsConnected { get; }
		public abstract Api.DataService.Rest.Configuration Configuration { get; }
		public abstract CatalogCollection Catalogs { get; }
		public abstract ServiceInformation ServiceInformation { get; }
		public abstract InterfaceVersionRange InterfaceVersionRange { get; }
		public abstract InspectionPlanEntityComparer Comparer { get; set; }
		public abstract RawDataModel RawDataModel { get; }
		public abstract bool UseHistory { get; set; }

		/// <summary>
		/// Forwards a null login request handler.
		/// </summary>
		[Obsolete("Try to switch to the other Connect method")]
		public void Connect(DatabaseConnection connection) => Connect(connection, null);

		public abstract void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler);

		[Obsolete("Try to switch to the other Reconnect method")]
		public void Reconnect()
			=> Reconnect(null);

		/// <summary>
		/// Passes the current Connection back into Connect; what happens when it is null is up to
		/// the subclass.
		/// </summary>
		public void Reconnect(ILoginRequestHandler loginRequestHandler)
			=> Connect(Connection, loginRequestHandler);

		public abstract void Disconnect();

		public abstract bool IsCurrent(PathInformation path, uint version, DateTime timeStamp);

		public abstract Task<IInspectionPlanEntity[]> GetChildrenAsync(PathInformation parentPath, bool sorted);

		public abstract IInspectionPlanEntity[] GetChildren(PathInformation parentPath, bool sorted);

		public abstract InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath);

		public abstract IEnumerable<IInspectionPlanEntity> EnumerateDescendants(PathInformation parentPath, EnumerationMode mode, bool sorted, bool includeParent = false);

		public abstract void FetchAll(CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths);

		public abstract Task RefreshCatalogues();

		public abstract void FetchHistory(IEnumerable<PathInformation> paths);

		/// <summary>
		/// The null-conditional invoke makes raising with no subscribers a no-op.
		/// </summary>
		protected void RaiseConnectionStateChanged()
			=> ConnectionStateChanged?.Invoke(this, EventArgs.Empty);

		protected void RaiseChanged()
			=> Changed?.Invoke(this, EventArgs.Empty);

		protected void RaiseItemsChanged(PathEventArgs e)
			=> ItemsChanged?.Invoke(this, e);

		protected void RaiseItemsFetching(PathEventArgs e)
			=> ItemsFetching?.Invoke(this, e);

		protected void RaiseItemsFetched(PathEventArgs e)
			=> ItemsFetched?.Invoke(this, e);

		protected void RaiseAttributesChanged(AttributeEventArgs e)
			=> AttributesChanged?.Invoke(this, e);

		protected void RaiseComparerChanged()
			=> ComparerChanged?.Invoke(this, EventArgs.Empty);

		protected void RaiseCatalogsChanged()
			=> CatalogsChanged?.Invoke(this, EventArgs.Empty);

		#region IDisposable

		bool _Disposed;

		/// <summary>
		/// Only marks the instance disposed; overrides release their own resources. A second call
		/// returns early.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_Disposed) return;

			_Disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			// No finalizer is declared here, so this only matters for subclasses that add one.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
