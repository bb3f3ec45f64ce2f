/*
 * Declares a model of inspection plan parts and characteristics that is bound to a database
 * connection. Entities are looked up by path or UUID, optionally as of a given date. Children are
 * read synchronously or asynchronously, sorted or not, and sorting goes with the settable
 * Comparer. HasChildren reports whether children are known yet, while FetchAll, FetchHistory and
 * RefreshCatalogues load further data on request. Events report connection state, fetch progress,
 * and item, attribute, comparer and catalog changes.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Threading.Tasks;

	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;

	/// <summary>
	/// A model containing all the inspection plan parts and characteristics. May fetch additional data on demand.
	/// </summary>
	public interface IAbstractInspectionPlanModel : IDisposable
	{
		event EventHandler<EventArgs> ConnectionStateChanged;

		event EventHandler<EventArgs> Changed;

		event EventHandler<PathEventArgs> ItemsChanged;

		/// <summary>
		/// ItemsFetching and ItemsFetched both carry a PathEventArgs, so listeners learn which
		/// paths are being loaded and which have finished.
		/// </summary>
		event EventHandler<PathEventArgs> ItemsFetching;

		event EventHandler<PathEventArgs> ItemsFetched;

		event EventHandler<AttributeEventArgs> AttributesChanged;

		event EventHandler<EventArgs> ComparerChanged;

		event EventHandler<EventArgs> CatalogsChanged;

		IInspectionPlanEntity this[ PathInformation path ]
		{
			get;
		}

		/// <summary>
		/// The date overloads return an entity as of that point in time, which matches the
		/// Timestamp that IInspectionPlanEntity exposes when reading history.
		/// </summary>
		IInspectionPlanEntity this[ PathInformation path, DateTime date ]
		{
			get;
		}

		IInspectionPlanEntity this[ Guid uuid ]
		{
			get;
		}

		IInspectionPlanEntity this[ Guid uuid, DateTime date ]
		{
			get;
		}

		DatabaseConnection Connection
		{
			get;
		}

		/// <summary>
		/// Returns the quality database factory for database specific actions.
		/// </summary>
		IQualityDatabaseFactory QualityDatabaseFactory
		{
			get;
		}

		bool IsConnected
		{
			get;
		}

		/// <summary>
		/// Gets the content of the configuration file.
		/// </summary>
		Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration Configuration
		{
			get;
		}

		/// <summary>
		/// Gets the catalog contents in a nested dictionary.
		/// </summary>
		CatalogCollection Catalogs
		{
			get;
		}

		ServiceInformation ServiceInformation
		{
			get;
		}

		InterfaceVersionRange InterfaceVersionRange
		{
			get;
		}

		INotifier Notifier
		{
			get;
		}

		/// <summary>
		/// The comparer which is used to sort entities in this model.
		/// </summary>
		InspectionPlanEntityComparer Comparer
		{
			get;
			set;
		}

		RawDataModel RawDataModel
		{
			get;
		}

		bool UseHistory
		{
			get; 
			set; 
		}
		
		void Connect(DatabaseConnection connection);

		void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler);

		void Disconnect();

		void Reconnect();

		void Reconnect(ILoginRequestHandler loginRequestHandler);

		bool IsCurrent(PathInformation path, uint version, DateTime timeStamp);
		
		Task<IInspectionPlanEntity[]> GetChildrenAsync(PathInformation parentPath, bool sorted);

		IInspectionPlanEntity[] GetChildren(PathInformation parentPath, bool sorted);
		
		/// <summary>
		/// Returns NotFetchedYet when the children state is still unknown, and per that enum a
		/// server request is then needed to decide.
		/// </summary>
		InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath);

		/// <summary>
		/// The mode picks which entities are traversed and in what order, per EnumerationMode.
		/// Because includeParent defaults to false, the parent itself is left out unless asked for.
		/// </summary>
		IEnumerable<IInspectionPlanEntity> EnumerateDescendants(
			PathInformation parentPath,
			EnumerationMode mode,
			bool sorted,
			bool includeParent = false );
		
		/// <summary>
		/// The paths are a params array, so callers may pass none, one or many. The CancelEventArgs
		/// defaults to null, and recursive defaults to true.
		/// </summary>
		void FetchAll(CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths);

		Task RefreshCatalogues();

		void FetchHistory(IEnumerable<PathInformation> paths);
	}

	/// <summary>
	/// Exposes the combined child models as an array of IAbstractInspectionPlanModel.
	/// </summary>
	public interface IMultiInspectionPlanModel
	{
		IAbstractInspectionPlanModel[] ChildModels
		{
			get;
		}
	}
}
