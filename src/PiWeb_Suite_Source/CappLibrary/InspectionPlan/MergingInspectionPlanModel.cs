/*
 * Presents a base inspection plan model and an optional overlay model as one merged view, and can
 * write the overlay's differences back into the base. Lookups by path or uuid and child or
 * descendant enumeration read the base first, then merge a matching overlay entity over it
 * attribute by attribute; an entity found only in the overlay is created from it when the options
 * allow new parts or characteristics. GetEntityStatus classifies each overlay path as new, merged
 * or unchanged, and GetItemsToAdd and GetItemsToUpdate build on it for ApplyChangesToBaseModel and
 * for the import log entries. The Options instance is shared state: the log method switches its
 * create and update flags on for a while, which changes what the indexers and item lists return
 * until they are restored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.Common;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	/// <summary>
	/// BaseModel is handed to the decorator base constructor; OverlayModel is optional, and when it
	/// is null the lookups and enumerations below return the base model's results without merging.
	/// </summary>
	public class MergingInspectionPlanModel : DecoratedInspectionPlanModel
	{
		/// <summary>
		/// Attribute key whose merged value is reset to the first entry of its catalog in Valvivia
		/// mode; see HaveToResetManualToleranceInput and GetManualToleranceInputNotDefinedValue.
		/// </summary>
		private const ushort ManualToleranceInputKey = 2583;
		/// <summary>
		/// Absolute tolerance shared by the CAD Y position filter in GetFilteredOverlayEntity and
		/// by the double comparison in IsEqual.
		/// </summary>
		private const double Tolerance = 1e-12;

		/// <summary>
		/// Optional target of CreateImportLogEntriesForAddedOrUpdatedItems; when null, that method
		/// still computes its item lists but writes no entries.
		/// </summary>
		private readonly ImportLog _ImportLog;
		/// <summary>
		/// Makes Dispose run its work once even if it is called repeatedly.
		/// </summary>
		private bool _Disposed;

		public MergingInspectionPlanModel( IAbstractInspectionPlanModel baseModel, IAbstractInspectionPlanModel overlayModel, MergingModelOptions options = null, ImportLog importLog = null )
			: base( baseModel )
		{
			// Both checks run after the base constructor has received baseModel; a disconnected
			// base is rejected because IsConnected, Connection, catalogs and configuration are all
			// read from it.
			if( baseModel == null )
			{
				throw new InvalidOperationException( "Base inspection plan model can not be null!" );
			}

			if( !baseModel.IsConnected )
			{
				throw new InvalidOperationException( "The base inspection plan model must be initialized in order to be usable by this merging model!" );
			}

			OverlayModel = overlayModel;
			// Base first, overlay second; a single entry when there is no overlay.
			ChildModels = OverlayModel == null ? new[] { BaseModel } : new[] { BaseModel, OverlayModel };
			// Holds a JSONClone of the given options, or defaults when none are passed; this
			// instance is the one read everywhere below and temporarily changed by the import log
			// method.
			Options = options != null ? options.JSONClone() : new MergingModelOptions();

			_ImportLog = importLog;

			if( OverlayModel != null )
			{
				// Only the overlay's events are registered here; Dispose unregisters the same
				// forwarding.
				RegisterEventForwarding( OverlayModel );
			}
		}

		/// <summary>
		/// When true, Dispose also disposes the base model; it starts false, so by default the
		/// caller keeps ownership of the base.
		/// </summary>
		public bool OwnsBaseModel { get; set; }

		public override RawData.RawDataModel RawDataModel { get; }

		#region IAbstractInspectionPlanModel member

		public override bool IsConnected => BaseModel.IsConnected;

		/// <summary>
		/// A base hit is merged with the overlay entity at the same path (MergeEntities returns the
		/// base unchanged if the overlay has none); unlike GetChildren, UpdateExistingItems is not
		/// consulted here. A base miss yields a part or characteristic built from the overlay only
		/// when the matching Create option is set, else null. For example, a characteristic found
		/// only in the overlay still yields null, even with CreateNewCharacteristics on, when its
		/// parent part does not resolve in this view.
		/// </summary>
		public override IInspectionPlanEntity this[PathInformation path]
		{
			get
			{
				var baseEntity = BaseModel[path];
				if( OverlayModel == null )
				{
					return baseEntity;
				}

				if( baseEntity != null )
				{
					baseEntity = MergeEntities( baseEntity, OverlayModel[path] );
				}
				else
				{
					var overlayEntity = OverlayModel[path];
					if( overlayEntity != null && overlayEntity.IsPart() && Options.CreateNewParts )
					{
						baseEntity = CreatePart( overlayEntity );
					}
					else if( overlayEntity != null && overlayEntity.IsCharacteristic() && Options.CreateNewCharacteristics )
					{
						baseEntity = CreateCharacteristic( overlayEntity );
					}
				}

				return baseEntity;
			}
		}

		/// <summary>
		/// The date is ignored because this model keeps no history, matching UseHistory returning
		/// false.
		/// </summary>
		public override IInspectionPlanEntity this[PathInformation path, DateTime date] => this[path];

		/// <summary>
		/// Same rules as the path indexer, with one difference in matching described at the merge
		/// step below.
		/// </summary>
		public override IInspectionPlanEntity this[Guid uuid]
		{
			get
			{
				var baseEntity = BaseModel[uuid];
				if( OverlayModel == null )
				{
					return baseEntity;
				}

				if( baseEntity != null )
				{
					// The overlay partner is found by the base entity's path, not by uuid, so
					// entities with different uuids in the two models still merge; only a base
					// miss searches the overlay by uuid.
					baseEntity = MergeEntities( baseEntity, OverlayModel[baseEntity.Path] );
				}
				else
				{
					var overlayEntity = OverlayModel[uuid];
					if( overlayEntity != null && overlayEntity.IsPart() && Options.CreateNewParts )
					{
						baseEntity = CreatePart( overlayEntity );
					}
					else if( overlayEntity != null && overlayEntity.IsCharacteristic() && Options.CreateNewCharacteristics )
					{
						baseEntity = CreateCharacteristic( overlayEntity );
					}
				}

				return baseEntity;
			}
		}

		public override IInspectionPlanEntity this[Guid uuid, DateTime date] => this[uuid];

		public override DatabaseConnection Connection => BaseModel.Connection;

		#endregion IAbstractInspectionPlanModel member

		public IAbstractInspectionPlanModel OverlayModel { get; }

		public override IAbstractInspectionPlanModel[] ChildModels { get; }

		public MergingModelOptions Options { get; }

		/// <summary>
		/// Reports false and ignores any assignment.
		/// </summary>
		public override bool UseHistory { get => false; set { } }

		/// <summary>
		/// Forwarded to the base model, so setting it here also changes how the base sorts;
		/// GetChildren uses it for the final sort.
		/// </summary>
		public override InspectionPlanEntityComparer Comparer
		{
			get => BaseModel.Comparer;
			set => BaseModel.Comparer = value;
		}

		public override Api.DataService.Rest.Configuration Configuration => BaseModel.Configuration;

		public override CatalogCollection Catalogs => BaseModel.Catalogs;

		public override ServiceInformation ServiceInformation => BaseModel.ServiceInformation;

		public override InterfaceVersionRange InterfaceVersionRange => BaseModel.InterfaceVersionRange;

		#region calling these is an error

		/// <summary>
		/// The connection is the base model's; this view cannot be connected on its own.
		/// </summary>
		public override void Connect( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler )
		{
			throw new NotSupportedException( "Connect is not supported by this merging inspection plan model!" );
		}

		/// <summary>
		/// Intentionally does nothing, so the base model stays connected.
		/// </summary>
		public override void Disconnect()
		{
		}

		/// <summary>
		/// Not an override; it exists only to throw when called.
		/// </summary>
		public void Initialize( DatabaseConnection connection, Api.DataService.Rest.Configuration configuration, CatalogCollection catalogs, IEnumerable<InspectionPlanBase> inspectionPlan )
		{
			throw new NotSupportedException( "Initialize is not supported by this merging inspection plan model!" );
		}

		public override bool IsCurrent( PathInformation path, uint version, DateTime timeStamp )
		{
			throw new NotSupportedException( "IsCurrent is not supported by this merging inspection plan model!" );
		}

		#endregion

		#region merging functions

		/// <summary>
		/// Children are keyed by name ignoring case, so base and overlay children whose names
		/// differ only in letter case count as the same entity. Base children go in first; an
		/// overlay child with a matching name replaces its base entry with the merged entity only
		/// when UpdateExistingItems is set, otherwise the base child stays unmerged. Unmatched
		/// overlay children are created through CreatePart or CreateCharacteristic per the Create
		/// options. Both models are asked for unsorted children, and the combined array is sorted
		/// once at the end with Comparer.
		/// </summary>
		public override IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted )
		{
			var entities = new Dictionary<string, IInspectionPlanEntity>( StringComparer.OrdinalIgnoreCase );

			foreach( var childEntity in BaseModel.GetChildren( parentPath, false ) )
			{
				entities[childEntity.Path.Name] = childEntity;
			}

			if( OverlayModel != null )
			{
				foreach( var childEntity in OverlayModel.GetChildren( parentPath, false ) )
				{
					if( entities.ContainsKey( childEntity.Path.Name ) )
					{
						if( Options.UpdateExistingItems )
						{
							entities[childEntity.Path.Name] = MergeEntities( entities[childEntity.Path.Name], childEntity );
						}
					}
					else if( childEntity.IsPart() && Options.CreateNewParts )
					{
						entities[childEntity.Path.Name] = CreatePart( childEntity );
					}
					else if( childEntity.IsCharacteristic() && Options.CreateNewCharacteristics )
					{
						entities[childEntity.Path.Name] = CreateCharacteristic( childEntity );
					}
				}
			}

			var items = entities.Values.ToArray();
			if( sorted )
			{
				Array.Sort( items, Comparer );
			}

			return items;
		}

		/// <summary>
		/// Same merge rules as GetChildren, awaiting the base and then the overlay in sequence;
		/// merging and creating still resolve parents through the synchronous indexer.
		/// </summary>
		public override async Task<IInspectionPlanEntity[]> GetChildrenAsync( PathInformation parentPath, bool sorted )
		{
			var items = new Dictionary<string, IInspectionPlanEntity>( StringComparer.OrdinalIgnoreCase );
			foreach( var childEntity in await BaseModel.GetChildrenAsync( parentPath, false ) )
			{
				items[childEntity.Path.Name] = childEntity;
			}

			if( OverlayModel != null )
			{
				foreach( var childEntity in await OverlayModel.GetChildrenAsync( parentPath, false ) )
				{
					if( items.ContainsKey( childEntity.Path.Name ) )
					{
						if( Options.UpdateExistingItems )
						{
							items[childEntity.Path.Name] = MergeEntities( items[childEntity.Path.Name], childEntity );
						}
					}
					else if( childEntity.IsPart() && Options.CreateNewParts )
					{
						items[childEntity.Path.Name] = CreatePart( childEntity );
					}
					else if( childEntity.IsCharacteristic() && Options.CreateNewCharacteristics )
					{
						items[childEntity.Path.Name] = CreateCharacteristic( childEntity );
					}
				}
			}

			var itemsArray = items.Values.ToArray();
			if( sorted )
			{
				Array.Sort( itemsArray, Comparer );
			}

			return itemsArray;
		}

		/// <summary>
		/// The overlay answers first; the base is asked only when the overlay reports
		/// HasNoChildren, so any other overlay state is returned as is. The Create options are not
		/// consulted here.
		/// </summary>
		public override InspectionPlanEntityChildrenState HasChildren( PathInformation parentPath )
		{
			var result = InspectionPlanEntityChildrenState.HasNoChildren;

			if( OverlayModel != null )
			{
				result = OverlayModel.HasChildren( parentPath );
			}

			if( result == InspectionPlanEntityChildrenState.HasNoChildren )
			{
				result = BaseModel.HasChildren( parentPath );
			}

			return result;
		}

		/// <summary>
		/// Keyed by full path, unlike GetChildren's name key. Each overlay descendant found in the
		/// base is merged regardless of UpdateExistingItems, and one missing from the base goes
		/// through CreateEntity directly, so the Create options and the parent-part check of
		/// CreateCharacteristic do not apply here. The sorted and includeParent flags are passed on
		/// to both models.
		/// </summary>
		public override IEnumerable<IInspectionPlanEntity> EnumerateDescendants( PathInformation parentPath, EnumerationMode mode, bool sorted, bool includeParent = false )
		{
			var entities = new Dictionary<PathInformation, IInspectionPlanEntity>();
			foreach( var childEntity in BaseModel.EnumerateDescendants( parentPath, mode, sorted, includeParent ) )
			{
				entities[childEntity.Path] = childEntity;
			}

			if( OverlayModel == null )
			{
				// Without an overlay the base descendants are returned after de-duplication by
				// path.
				return entities.Values;
			}

			foreach( var childEntity in OverlayModel.EnumerateDescendants( parentPath, mode, sorted, includeParent ) )
			{
				if( entities.ContainsKey( childEntity.Path ) )
				{
					entities[childEntity.Path] = MergeEntities( entities[childEntity.Path], childEntity );
				}
				else
				{
					entities[childEntity.Path] = CreateEntity( childEntity );
				}
			}

			return entities.Values;
		}

		/// <summary>
		/// Returns the overlay entity itself unless its type's attribute merge behaviour is Custom.
		/// In that case it builds a copy holding only the attributes that
		/// Options.IsMergeAttributeOfNewEntry accepts for a new entry, and reparents it to this
		/// view's entity at the parent path. Null passes through unchanged.
		/// </summary>
		private IInspectionPlanEntity CreateEntity( IInspectionPlanEntity entity )
		{
			IInspectionPlanEntity result = entity;

			if( entity != null )
			{
				if( entity.Type == InspectionPlanEntity.Part && Options.PartAttributeMergeBehavior == AttributeMergeBehavior.Custom ||
					entity.Type == InspectionPlanEntity.Characteristic && Options.CharacteristicAttributeMergeBehavior == AttributeMergeBehavior.Custom )
				{
					var values = entity.GetAllAttributes().Where( value => Options.IsMergeAttributeOfNewEntry( entity, value.Key ) ).ToDictionary( k => k.Key, v => v.Value );
					// The parent is resolved through this view's indexer, which can in turn merge
					// or create entities up the path.
					result = new SimpleInspectionPlanEntity( entity.Uuid, entity.Version, entity.Timestamp, entity.Comment, entity.Path, entity.Type, entity.Parent != null ? this[entity.Parent.Path] : null, values );
				}
			}

			return result;
		}

		/// <summary>
		/// Parts need no parent check, so creation goes straight to CreateEntity.
		/// </summary>
		private IInspectionPlanEntity CreatePart( IInspectionPlanEntity entity )
		{
			return CreateEntity( entity );
		}

		/// <summary>
		/// A characteristic is created only when its parent part resolves in this view. That lookup
		/// can itself create the parent from the overlay when CreateNewParts is set, so a new
		/// characteristic under a part that exists only in the overlay appears only when both
		/// CreateNewParts and CreateNewCharacteristics are on.
		/// </summary>
		private IInspectionPlanEntity CreateCharacteristic( IInspectionPlanEntity entity )
		{
			if( entity != null )
			{
				if( this[entity.Path.ParentPartPath] == null )
				{
					return null;
				}
			}

			return CreateEntity( entity );
		}

		/// <summary>
		/// Either side may be null, and then the other is returned. Otherwise the result starts
		/// from every base attribute; each overlay attribute that Options.IsMergeAttribute accepts
		/// for the base entity replaces the base value, or removes the key when the overlay value
		/// is null. Attributes the overlay lacks keep their base value.
		/// </summary>
		private IInspectionPlanEntity MergeEntities( IInspectionPlanEntity baseEntity, IInspectionPlanEntity overlayEntity )
		{
			if( overlayEntity == null )
			{
				return baseEntity;
			}

			if( baseEntity == null )
			{
				return overlayEntity;
			}

			var baseAttributes = new Dictionary<ushort, object>();

			foreach( var value in baseEntity.GetAllAttributes() )
			{
				baseAttributes[value.Key] = value.Value;
			}

			foreach( var value in overlayEntity.GetAllAttributes() )
			{
				if( Options.IsMergeAttribute( baseEntity, value.Key ) )
				{
					if( value.Value == null )
					{
						baseAttributes.Remove( value.Key );
					}
					else
					{
						baseAttributes[value.Key] = value.Value;
					}
				}
			}

			// In Valvivia mode a merged value for ManualToleranceInputKey that differs from its
			// catalog's first entry is set to that entry. For example, base value A merged with
			// overlay value B, where the catalog's first entry is C, ends as C; an entry that
			// already equals C stays.
			if( InspectionPlanConfiguration.Configuration.PiWebMode == InspectionPlanConfiguration.PiWebModeKind.Valvivia )
			{
				if( baseAttributes.ContainsKey( ManualToleranceInputKey ) &&
				    HaveToResetManualToleranceInput( baseEntity, baseAttributes[ManualToleranceInputKey] ) )
				{
					baseAttributes[ManualToleranceInputKey] = GetManualToleranceInputNotDefinedValue();
				}
			}

			// The merged entity keeps the base uuid but takes version, timestamp, comment, path
			// and type from the overlay; its parent is resolved through this view.
			return new SimpleInspectionPlanEntity( baseEntity.Uuid, overlayEntity.Version, overlayEntity.Timestamp, overlayEntity.Comment, overlayEntity.Path, overlayEntity.Type,
				baseEntity.Parent != null ? this[baseEntity.Parent.Path] : null, baseAttributes );
		}

		/// <summary>
		/// True only when the key is a merge attribute for this entity, its catalog yields a first
		/// entry, and the given value differs from that entry by Equals; a null value against an
		/// existing entry also returns true.
		/// </summary>
		private bool HaveToResetManualToleranceInput( IInspectionPlanEntity baseEntity, object manualToleranceInputValue )
		{
			if( !Options.IsMergeAttribute( baseEntity, ManualToleranceInputKey ) )
			{
				return false;
			}

			var manualToleranceInputNotDefinedValue = GetManualToleranceInputNotDefinedValue();
			return manualToleranceInputNotDefinedValue != null && !Equals( manualToleranceInputValue, manualToleranceInputNotDefinedValue );
		}

		/// <summary>
		/// Returns null unless catalogs are loaded, the configuration defines the key as a catalog
		/// attribute, and that catalog has at least one entry; otherwise the first entry in catalog
		/// order.
		/// </summary>
		private CatalogEntry GetManualToleranceInputNotDefinedValue()
		{
			if( this.Catalogs == null || !( Configuration?.GetDefinition( ManualToleranceInputKey ) is CatalogAttributeDefinition ) )
			{
				return null;
			}

			Catalog catalog = DataService.Rest.CatalogCollectionExtensions.GetCatalogue( this.Catalogs, ManualToleranceInputKey, this.Configuration );
			if( catalog?.CatalogEntries == null || catalog.CatalogEntries.Length == 0 )
			{
				return null;
			}

			return catalog.CatalogEntries.First();
		}

		/// <summary>
		/// Fetches the base and then the overlay with the same cancel arguments, recursion flag and
		/// paths.
		/// </summary>
		public override void FetchAll( CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths )
		{
			BaseModel.FetchAll( e, recursive, paths );
			OverlayModel?.FetchAll( e, recursive, paths );
		}

		public override void FetchHistory( IEnumerable<PathInformation> paths )
		{
			throw new NotSupportedException( "FetchHistory is not supported by this merging inspection plan model!" );
		}
		#endregion

		/// <summary>
		/// Refreshes the catalogues of the base model and, if present, of the overlay model.
		/// </summary>
		/// <returns></returns>
		public override async Task RefreshCatalogues()
		{
			// The overlay refresh starts only after the base refresh has finished;
			// ConfigureAwait(false) lets the continuation run on any thread.
			await BaseModel.RefreshCatalogues().ConfigureAwait( false );
			if( this.OverlayModel != null )
			{
				await this.OverlayModel.RefreshCatalogues().ConfigureAwait( false );
			}
		}

		#region Connection specific functions

		/// <summary>
		/// Applies changes from overlay model to base model (synchronous)
		/// </summary>
		/// <param name="entityGuidMappings">Optional Guids to replace in overlay model before applying to base model</param>
		/// <param name="versionInfo">Version to write the changes to</param>
		public void ApplyChangesToBaseModel( Dictionary<Guid, Guid> entityGuidMappings = null, VersionInfo versionInfo = null )
		{
			// A null path set means every overlay path is applied.
			ApplyChangesToBaseModel( null, entityGuidMappings, versionInfo );
		}

		/// <summary>
		/// Applies changes from overlay model to base model synchronous)
		/// </summary>
		/// <param name="paths">Optional paths to apply from overlay model; null for all paths</param>
		/// <param name="entityGuidMappings">Optional Guids to replace in overlay model before applying to base model</param>
		/// <param name="versionInfo">Version to write the changes to</param>
		public void ApplyChangesToBaseModel( IEnumerable<PathInformation> paths, Dictionary<Guid, Guid> entityGuidMappings = null, VersionInfo versionInfo = null )
		{
			// Without an overlay there is nothing to write, and the method returns before the
			// writable model is looked up.
			if( OverlayModel == null )
			{
				return;
			}

			// Looked up first so that a base without a reachable WritableInspectionPlanModel
			// throws before any catalog entry is written.
			var writableModel = this.FindWritableModel();

			// Catalog entries are written and the base catalogs refreshed before any item is added
			// or updated, so items referring to new catalog entries can find them; Wait blocks the
			// caller and surfaces failures as an AggregateException.
			UpdateCatalogValuesAsync( this.BaseModel, this.QualityDatabaseFactory, this.OverlayModel.Catalogs ).Wait();

			HashSet<PathInformation> paths2Write = paths != null ? new HashSet<PathInformation>( paths ) : null;

			//create GUID mapping between two files for EDS links
			if( entityGuidMappings != null )
			{
				// Walks every overlay path and, for each path kept by the path set where base and
				// overlay uuids differ, records overlay uuid to base uuid in the caller's
				// dictionary; other existing entries stay. The unfiltered overlay entity is used
				// here, unlike in the import log method.
				var allPaths = OverlayModel.EnumerateDescendants( PathInformation.Root, EnumerationMode.AllBreadthFirst, true ).Select( e => e.Path );
				foreach( var overlayPath in allPaths )
				{
					if( paths2Write == null || paths2Write.Contains( overlayPath ) )
					{
						var overlayEntity = GetOverlayEntity( overlayPath );
						if( overlayEntity != null )
						{
							var baseEntity = GetBaseEntity( overlayPath );
							if( baseEntity != null )
							{
								if( baseEntity.Uuid != overlayEntity.Uuid )
								{
									entityGuidMappings[overlayEntity.Uuid] = baseEntity.Uuid;
								}
							}
						}
					}
				}
			}

			// Nothing is written when all three options are off. Both lists are materialized with
			// ToArray before any write, so their statuses reflect the base as it was before
			// AddRange.
			if( this.Options.CreateNewParts || this.Options.CreateNewCharacteristics || Options.UpdateExistingItems )
			{
				var itemsToAdd = GetItemsToAdd( EnumerationMode.AllBreadthFirst ).Where( e => paths2Write == null || paths2Write.Contains( e.Path ) ).ToArray();
				var itemsToUpdate = GetItemsToUpdate( EnumerationMode.AllBreadthFirst ).Where( e => paths2Write == null || paths2Write.Contains( e.Path ) ).ToArray();
				// Items are added first, then attributes updated, then the changes committed, all
				// with the same versionInfo; breadth-first enumeration puts each parent before its
				// children in the add list.
				writableModel.AddRange( itemsToAdd, versionInfo ).Wait();
				writableModel.UpdateAttributes( itemsToUpdate );
				writableModel.CommitChanges( versionInfo );
			}
		}

		/// <summary>
		/// Only catalogs already in the base, matched by uuid, are touched; imported catalogs with
		/// unknown uuids are skipped. An imported entry whose key the base catalog lacks is created
		/// when it has at least one non-blank attribute value, and an entry present in both is sent
		/// as an update when the two ToString forms differ. The base catalogs are refreshed once,
		/// at the end, and only if something was written.
		/// </summary>
		private static async Task UpdateCatalogValuesAsync( IAbstractInspectionPlanModel model, IQualityDatabaseFactory factory, CatalogCollection importedCatalogs )
		{
			// A fresh database access is created over the model's own connection, using a login
			// handler without context.
			var qualityDatabase = factory.CreateQualityDatabase( model.Connection, LoginRequestHandlerFactory.CreateWithoutContext() );
			// Two base catalogs with the same uuid make ToDictionary throw.
			var previousCatalogs = model.Catalogs.ToDictionary( cat => cat.Uuid );

			bool updateCatalogs = false;

			foreach( var newCat in importedCatalogs )
			{
				Catalog oldCat;
				if( previousCatalogs.ContainsKey( newCat.Uuid ) )
				{
					oldCat = previousCatalogs[newCat.Uuid];
					var newEntries = newCat.CatalogEntries.Where( e => oldCat[e.Key] == null ).Where( e =>
						e.Attributes.Length > 0 &&
						e.Attributes.Any( a => !string.IsNullOrWhiteSpace( a.Value ) )   // empty values are optional in the Header and we do not want to add empty catalogs values
					).ToArray();

					// Compared by string form ignoring case, so an entry that changed only in
					// letter case is not sent.
					var changedEntries = newCat.CatalogEntries.Where( e => oldCat[e.Key] != null )
						.Where( e => !string.Equals( e.ToString(), oldCat[e.Key].ToString(), StringComparison.OrdinalIgnoreCase ) ).ToArray();

					if( newEntries.Length > 0 )
					{
						await qualityDatabase.DataServiceRest.CreateCatalogEntries( newCat.Uuid, newEntries );
						updateCatalogs = true;
					}

					if( changedEntries.Length > 0 )
					{
						// The update carries the base catalog's identity, name and valid
						// attributes but only the changed entries.
						var catToUpdate = new Catalog
						{
							Uuid = oldCat.Uuid,
							Name = oldCat.Name,
							ValidAttributes = oldCat.ValidAttributes,
							CatalogEntries = changedEntries
						};

						await qualityDatabase.DataServiceRest.UpdateCatalogs( new[] { catToUpdate } );
						updateCatalogs = true;
					}
				}
			}

			if( updateCatalogs )
			{
				await model.RefreshCatalogues();
			}
		}

		/// <summary>
		/// Unwraps AbstractFilteringInspectionPlanModel layers until a WritableInspectionPlanModel
		/// is found; any other model type ends the search, and a failed search throws.
		/// </summary>
		private WritableInspectionPlanModel FindWritableModel()
		{
			WritableInspectionPlanModel result = BaseModel as WritableInspectionPlanModel;
			IAbstractInspectionPlanModel baseModel = BaseModel;

			while( result == null && baseModel is AbstractFilteringInspectionPlanModel )
			{
				baseModel = ( ( (AbstractFilteringInspectionPlanModel) baseModel ).BaseModel );
				result = baseModel as WritableInspectionPlanModel;
			}

			if( result == null )
			{
				throw new InvalidOperationException(
					"" +
					"Base model is not a WritableInspectionPlanModel! " +
					"This method can only be called when the base model is a WritableInspectionPlanModel." );
			}

			return result;
		}

		#endregion Connection specific functions

		#region Import functions

		/// <summary>
		/// Creates import log entries for added and updated items
		/// </summary>
		/// <param name="paths"></param>
		/// <param name="entityGuidMappings"></param>
		public void CreateImportLogEntriesForAddedOrUpdatedItems( IEnumerable<PathInformation> paths, Dictionary<Guid, Guid> entityGuidMappings = null )
		{
			// Without an overlay there is nothing to compare, so no entries are written.
			if( OverlayModel != null )
			{
				// The three flags are saved so that the status methods and indexers report every
				// candidate while the messages still say whether items were really added or used;
				// they are written back at the end.
				var createNewPartsBackup = Options.CreateNewParts;
				var createNewCharacteristicsBackup = Options.CreateNewCharacteristics;
				var updateExistingItemsBackup = Options.UpdateExistingItems;

				if( !Options.CreateNewParts || !Options.CreateNewCharacteristics || !Options.UpdateExistingItems )
				{
					// This is needed to set up the GetItemsToAdd and GetItemsToUpdate functions to avoid creating log entries for skiped by the model filters entities.
					Options.CreateNewParts = Options.CreateNewCharacteristics = Options.UpdateExistingItems = true;
				}

				// A null path set means every overlay path is reported.
				HashSet<PathInformation> paths2Write = paths != null ? new HashSet<PathInformation>( paths ) : null;

				//create GUID mapping between two files for EDS links
				if( entityGuidMappings != null )
				{
					var allPaths = OverlayModel.EnumerateDescendants( PathInformation.Root, EnumerationMode.AllBreadthFirst, true ).Select( e => e.Path );
					foreach( var overlayPath in allPaths )
					{
						if( paths2Write == null || paths2Write.Contains( overlayPath ) )
						{
							// Uses the left/right filtered overlay entity, so filtered-out
							// entities get no uuid mapping here.
							var overlayEntity = GetFilteredOverlayEntity( overlayPath );
							if( overlayEntity != null )
							{
								var baseEntity = GetBaseEntity( overlayPath );
								if( baseEntity != null )
								{
									if( baseEntity.Uuid != overlayEntity.Uuid )
									{
										entityGuidMappings[overlayEntity.Uuid] = baseEntity.Uuid;
									}
								}
							}
						}
					}
				}

				// With the flags forced on, these lists include items the caller's options would
				// not add or update.
				var itemsToAdd = GetItemsToAdd( EnumerationMode.AllBreadthFirst ).Where( e => paths2Write == null || paths2Write.Contains( e.Path ) ).ToArray();
				var parts2Add = itemsToAdd.Where( item => item.IsPart() );
				var chars2Add = itemsToAdd.Where( item => item.IsCharacteristic() );
				var itemsToUpdate = GetItemsToUpdate( EnumerationMode.AllBreadthFirst ).Where( e => paths2Write == null || paths2Write.Contains( e.Path ) ).ToArray();

				if( _ImportLog != null )
				{
					// Puts each listed path on its own indented line after the message header.
					string separator = " " + Environment.NewLine + "   ";
					string partsToAdd = string.Join( separator, parts2Add.Select( entity => entity.Path ) );
					string characteristicsToAdd = string.Join( separator, chars2Add.Select( entity => entity.Path ) );
					// An update is listed only when GetUpdatedAttributesInfo finds a real value
					// difference; it compares without the manual tolerance pseudo-change, so items
					// flagged only because of that reset are left out.
					string attributesToUpdate = string.Join( separator, itemsToUpdate.Select( entity => new { entity, updatedAttributesInfo = this.GetUpdatedAttributesInfo( entity ) } )
						.Where( a => !a.updatedAttributesInfo.IsEmpty() )
						.Select( a => a.entity.Path + " (" + a.updatedAttributesInfo + ")" )
						.ToList() );

					// The log state follows the configured action: Info writes Success, Warning
					// writes Warning, Error writes Failure; any other action value writes nothing.
					if( partsToAdd != "" )
					{
						// The wording uses the saved flag, not the forced one, to tell whether the
						// parts were really added.
						string message = $"The following new parts were { ( createNewPartsBackup ? "" : "detected but not " ) }added:" + separator + partsToAdd;
						if( Options.NewPartsAction == ItemsAction.Info )
						{
							_ImportLog.AppendStandardFormatedLogItem( LogState.Success, message );
						}
						if( Options.NewPartsAction == ItemsAction.Warning )
						{
							_ImportLog.AppendStandardFormatedLogItem( LogState.Warning, message );
						}
						if( Options.NewPartsAction == ItemsAction.Error )
						{
							_ImportLog.AppendStandardFormatedLogItem( LogState.Failure, message );
						}
					}
					if( characteristicsToAdd != "" )
					{
						string message = $"The following new characteristics were { ( createNewCharacteristicsBackup ? "" : "detected but not " ) }added:" + separator + characteristicsToAdd;
						if( Options.NewCharacteristicsAction == ItemsAction.Info )
						{
							_ImportLog.AppendStandardFormatedLogItem( LogState.Success, message );
						}
						if( Options.NewCharacteristicsAction == ItemsAction.Warning )
						{
							_ImportLog.AppendStandardFormatedLogItem( LogState.Warning, message );
						}
						if( Options.NewCharacteristicsAction == ItemsAction.Error )
						{
							_ImportLog.AppendStandardFormatedLogItem( LogState.Failure, message );
						}
					}
					if( attributesToUpdate != "" )
					{
						string message = "New attribute values for the following inspection plan entities were detected " + ( updateExistingItemsBackup ? "and used" : "but not used" ) + ":" + separator + attributesToUpdate;
						if( Options.ExistingItemsAction == ItemsAction.Info )
						{
							_ImportLog.AppendStandardFormatedLogItem( LogState.Success, message );
						}
						if( Options.ExistingItemsAction == ItemsAction.Warning )
						{
							_ImportLog.AppendStandardFormatedLogItem( LogState.Warning, message );
						}
						if( Options.ExistingItemsAction == ItemsAction.Error )
						{
							_ImportLog.AppendStandardFormatedLogItem( LogState.Failure, message );
						}
					}
				}
				// The saved values are written back only if at least one had been forced on.
				if( !createNewPartsBackup || !createNewCharacteristicsBackup || !updateExistingItemsBackup )
				{
					Options.CreateNewParts = createNewPartsBackup;
					Options.CreateNewCharacteristics = createNewCharacteristicsBackup;
					Options.UpdateExistingItems = updateExistingItemsBackup;
				}
			}
		}

		/// <summary>
		/// Yields, lazily, a SimpleInspectionPlanEntity copy of the merged entity for each overlay
		/// descendant (root excluded) whose status is NewItem and that resolves in this view, so
		/// both the left/right filter and the indexer's Create checks apply. Because evaluation is
		/// deferred, the options in effect at enumeration time decide the result.
		/// </summary>
		public IEnumerable<SimpleInspectionPlanEntity> GetItemsToAdd( EnumerationMode mode )
		{
			if( Options.CreateNewParts || Options.CreateNewCharacteristics )
			{
				var overlayModel = this.OverlayModel;
				if( overlayModel != null )
				{
					return overlayModel
						.EnumerateDescendants( PathInformation.Root, mode, false )
						.Where( e => GetEntityStatus( e.Path ) == MergedItemStatus.NewItem && this[e.Path] != null )
						.Select( e => new SimpleInspectionPlanEntity( this[e.Path] ) );
				}
			}
			return new SimpleInspectionPlanEntity[0];
		}

		/// <summary>
		/// Includes the root and keeps paths whose status is MergedItem, counting a pending manual
		/// tolerance reset as a change; returns the merged entities themselves, not copies.
		/// Evaluation is deferred as in GetItemsToAdd.
		/// </summary>
		public IEnumerable<IInspectionPlanEntity> GetItemsToUpdate( EnumerationMode mode )
		{
			if( Options.UpdateExistingItems && OverlayModel != null )
			{
				return OverlayModel.EnumerateDescendants( PathInformation.Root, mode, false, true )
					.Where( e => GetEntityStatus( e.Path, false, true ) == MergedItemStatus.MergedItem )
					.Select( e => this[e.Path] );
			}
			return new IInspectionPlanEntity[0];
		}

		/// <summary>
		/// With deep set, descends through nested merging models to the innermost base; otherwise
		/// it reads this model's BaseModel.
		/// </summary>
		public IInspectionPlanEntity GetBaseEntity( PathInformation path, bool deep = false )
		{
			if( deep )
			{
				if( BaseModel is MergingInspectionPlanModel mergingModel )
				{
					return mergingModel.GetBaseEntity( path, true );
				}

				return BaseModel[path];
			}

			return this.BaseModel[path];
		}

		/// <summary>
		/// Applies the left/right import options by the sign of the CAD Y position, using
		/// Tolerance: at or below zero is checked against ImportLeftCharacteristics, above zero
		/// against ImportRightCharacteristics. For example, Y = -5 is dropped when left import is
		/// off. The check applies to any entity with a CAD location; an entity without one is
		/// dropped only when it is a characteristic whose parent path fails the filter, checked
		/// recursively.
		/// </summary>
		private IInspectionPlanEntity GetFilteredOverlayEntity( PathInformation path )
		{
			if( OverlayModel == null )
			{
				return null;
			}

			var overlayEntity = OverlayModel[path];
			if( overlayEntity != null )
			{
				if( !Options.ImportLeftCharacteristics || !Options.ImportRightCharacteristics )
				{
					var cadLocation = overlayEntity.GetCadLocation();
					if( cadLocation.HasValue )
					{
						if( ( cadLocation.Value.Y.IsLessThanOrEqualTo( 0, Tolerance ) && !Options.ImportLeftCharacteristics ) ||
							( cadLocation.Value.Y.IsGreaterThan( 0, Tolerance ) && !Options.ImportRightCharacteristics ) )
						{
							overlayEntity = null;
						}
					}

					if( !cadLocation.HasValue && overlayEntity.Type == InspectionPlanEntity.Characteristic )
					{
						// check cad location of parent part
						if( GetFilteredOverlayEntity( overlayEntity.Path.ParentPath ) == null ) //parent part does not pass filter
						{
							overlayEntity = null; //this unknown char does not pass the filter
						}
					}
				}
			}

			return overlayEntity;
		}

		private IInspectionPlanEntity GetOverlayEntity( PathInformation path )
		{
			return this.OverlayModel?[path];
		}

		/// <summary>
		/// No filtered overlay entity gives UnchangedItem, an overlay-only entity gives NewItem,
		/// and an entity present in both gives MergedItem unless UpdateExistingItems is off or
		/// IsEqual finds every merge attribute equal.
		/// </summary>
		public MergedItemStatus GetEntityStatus( PathInformation entityPath, bool diffOnLeafModel = false, bool pseudoChangeInManualToleranceInput = true )
		{
			var result = MergedItemStatus.UnchangedItem;

			var baseEntity = GetBaseEntity( entityPath, false );
			var overlayEntity = GetFilteredOverlayEntity( entityPath );

			if( overlayEntity == null )
			{
				result = MergedItemStatus.UnchangedItem;
			}
			else if( baseEntity == null )
			{
				result = MergedItemStatus.NewItem;
			}
			else if( !this.Options.UpdateExistingItems || IsEqual( baseEntity, overlayEntity, null, pseudoChangeInManualToleranceInput ) )
			{
				result = MergedItemStatus.UnchangedItem;
			}
			else
			{
				result = MergedItemStatus.MergedItem;
			}

			// With diffOnLeafModel and a nested merging base, a result above NewItem is replaced
			// by the nested model's status when that one is smaller.
			if( diffOnLeafModel && result > MergedItemStatus.NewItem && this.BaseModel is MergingInspectionPlanModel mergingBaseModel )
			{
				var subResult = mergingBaseModel.GetEntityStatus( entityPath, true, pseudoChangeInManualToleranceInput );
				if( subResult < result )
				{
					result = subResult;
				}
			}

			return result;
		}

		/// <summary>
		/// Compares one base attribute with the overlay's value for the same key. A pending manual
		/// tolerance reset counts as a difference when pseudo-change checking is on. Catalog
		/// entries use CatalogEntryComparer, and doubles and DateTimes use the private overloads
		/// below when the overlay has a value; everything else falls to Equals, where a null base
		/// also matches an empty-string overlay.
		/// </summary>
		public bool IsEqual( AttributeValue baseValue, IInspectionPlanEntity overlayEntity, bool treatMissingAttributeInOverlayAsEqual, bool pseudoChangeInManualToleranceInput = true )
		{
			if( baseValue.Key == ManualToleranceInputKey &&
				pseudoChangeInManualToleranceInput &&
				HaveToResetManualToleranceInput( overlayEntity, baseValue.Value ) )
			{
				return false;
			}

			// A null overlay counts as missing the key; then the result is equal when the base
			// value is null or treatMissingAttributeInOverlayAsEqual is set, and the
			// non-short-circuit | evaluates both sides.
			if( overlayEntity?.EntityValueExists( baseValue.Key ) != true )
			{
				return baseValue.Value == null | treatMissingAttributeInOverlayAsEqual;
			}

			if( overlayEntity[baseValue.Key] == null )
			{
				return baseValue.Value == null;
			}

			switch( baseValue.Value )
			{
				case CatalogEntry baseCatalogEntry:
					return DataService.Rest.CatalogEntryComparer.Default.Equals( baseCatalogEntry, overlayEntity[baseValue.Key] as CatalogEntry );

				case double baseDoubleValue when overlayEntity.HasEntityValue( baseValue.Key ):
					return IsEqual( baseDoubleValue, overlayEntity[baseValue.Key] );

				case DateTime baseDateTimeValue when overlayEntity.HasEntityValue( baseValue.Key ):
					return IsEqual( baseDateTimeValue, overlayEntity[baseValue.Key] );
			}

			return baseValue.Value == null && overlayEntity[baseValue.Key].Equals( string.Empty ) || Equals( baseValue.Value, overlayEntity[baseValue.Key] );
		}

		/// <summary>
		/// Null on either side is unequal. Keys come from the union of both entities, filtered by
		/// IsMergeAttribute, so an attribute only the overlay has is compared against a null base
		/// value. Without a reporter the loop stops at the first difference; with one, keys are
		/// sorted and every difference is reported.
		/// </summary>
		public bool IsEqual( IInspectionPlanEntity baseEntity, IInspectionPlanEntity overlayEntity, Action<string> reportNotEquals = null, bool pseudoChangeInManualToleranceInput = true )
		{
			if( baseEntity == null || overlayEntity == null )
			{
				return false;
			}

			var attributeKeys = new HashSet<ushort>();
			attributeKeys.UnionWith( baseEntity.GetAllAttributes().Select( v => v.Key ) );
			attributeKeys.UnionWith( overlayEntity.GetAllAttributes().Select( v => v.Key ) );

			//pre-sort attributes, so the not-equal-values are reported in a predictable order
			IEnumerable<ushort> sortedAttributes;
			if( reportNotEquals != null )
			{
				sortedAttributes = attributeKeys.OrderBy( k => k ).ToList();
			}
			else
			{
				sortedAttributes = attributeKeys;
			}

			bool result = true;

			var filteredAttributes = sortedAttributes.Where( k => Options.IsMergeAttribute( baseEntity, k ) );
			foreach( var key in filteredAttributes )
			{
				bool isAttributeEqual = IsEqual( new AttributeValue( key, baseEntity[key] ), overlayEntity, Options.IgnoreNonExistingAttributes, pseudoChangeInManualToleranceInput );
				result &= isAttributeEqual;
				if( !isAttributeEqual )
				{
					if( reportNotEquals == null )
					{
						break;
					}

					var error = $"Key {key} is not equal: ";
					// Reading or formatting the values can throw; the exception text is then
					// appended to the message instead of escaping.
					try
					{
						var baseValue = baseEntity[key];
						if( baseValue != null )
						{
							error += $"BaseType {baseValue.GetType().FullName} and value {baseValue} do not match with ";
						}
						else
						{
							error += "BaseValue <null> does not match with ";
						}

						var overlayValue = overlayEntity[key];
						if( overlayValue != null )
						{
							error += $"OverlayType {overlayValue.GetType().FullName} and value {overlayValue}";
						}
						else
						{
							error += "OverlayValue <null>";
						}
					}
					catch( Exception ex )
					{
						error += ex.ToString();
					}

					reportNotEquals( error );
				}
			}

			return result;
		}

		/// <summary>
		/// Builds "key: base =&gt; overlay" for each differing merge attribute in key order, joined
		/// by "; ", and returns an empty string when the base entity is missing. For example, key 5
		/// with base 1.0 and overlay 2.0 gives "5: 1 =&gt; 2". The pseudo-change flag is false, so
		/// only real value differences appear.
		/// </summary>
		public string GetUpdatedAttributesInfo( IInspectionPlanEntity overlayEntity )
		{
			var result = new List<string>();
			var baseEntity = GetBaseEntity( overlayEntity.GetPath() );
			if( baseEntity != null && overlayEntity != null )
			{
				var attributeKeys = new HashSet<ushort>();
				attributeKeys.UnionWith( baseEntity.GetAllAttributes().Select( v => v.Key ) );
				attributeKeys.UnionWith( overlayEntity.GetAllAttributes().Select( v => v.Key ) );

				//pre-sort attributes, so the not-equal-values are reported in a predictable order
				var sortedAttributes = attributeKeys.OrderBy( k => k ).ToList();

				var filteredAttributes = sortedAttributes.Where( k => Options.IsMergeAttribute( baseEntity, k ) );
				foreach( ushort key in filteredAttributes )
				{
					bool isAttributeEqual = IsEqual( new AttributeValue( key, baseEntity[key] ), overlayEntity, Options.IgnoreNonExistingAttributes, false );
					if( !isAttributeEqual )
					{
						var change = $"{key}: ";
						try
						{
							var baseValue = baseEntity[key];
							if( baseValue != null )
							{
								change += $"{baseValue} => ";
							}
							else
							{
								change += "<null> => ";
							}

							var overlayValue = overlayEntity[key];
							if( overlayValue != null )
							{
								change += $"{overlayValue}";
							}
							else
							{
								change += "<null>";
							}
						}
						catch( Exception ex )
						{
							change += ex.ToString();
						}

						result.Add( change );
					}
				}
			}
			return string.Join( "; ", result );
		}
		#endregion

		/// <summary>
		/// Returns the uuid of the entity at the path in each layer, innermost base first and then
		/// each overlay outward; layers without the path add nothing, and equal uuids appear once
		/// per layer, so base A and overlay A give [A, A].
		/// </summary>
		public List<Guid> CollectPathGuids( PathInformation currentPath )
		{
			var guids = new List<Guid>();

			if( BaseModel is MergingInspectionPlanModel mergingModel )
			{
				guids.AddRange( mergingModel.CollectPathGuids( currentPath ) );
			}
			else
			{
				var entity = BaseModel[currentPath];
				if( entity != null )
				{
					guids.Add( entity.Uuid );
				}
			}
			var overlayEntity = OverlayModel?[currentPath];
			if( overlayEntity != null )
			{
				guids.Add( overlayEntity.Uuid );
			}

			return guids;
		}

		#region IDisposable member

		/// <summary>
		/// Disposes the base only when OwnsBaseModel is set; the overlay is not disposed, only its
		/// event forwarding is removed.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( _Disposed )
			{
				return;
			}

			if( disposing )
			{
				if( OwnsBaseModel )
				{
					this.BaseModel?.Dispose();
				}

				if( OverlayModel != null )
				{
					this.UnregisterEventForwarding( OverlayModel );
				}
			}

			// Set before base.Dispose so a repeated call returns at the guard.
			_Disposed = true;

			base.Dispose( disposing );
		}

		#endregion IDisposable member

		#region GD&T settings

		/// <summary>
		/// A right side that is not a double is unequal. Without rounding, the difference must be
		/// within Tolerance; with rounding, it is first rounded to DecimalPlacesForValueComparison
		/// digits. For example, with 2 digits, 1.004 against 1.0 differs by 0.004, rounds to 0.00
		/// and is equal, while 1.006 rounds to 0.01 and is not. Math.Round throws for digit counts
		/// outside 0 to 15; that failure is logged and the plain tolerance check used instead.
		/// </summary>
		private bool IsEqual( double left, object right )
		{
			if( !( right is double rightValue ) )
			{
				return false;
			}

			double difference = rightValue - left;

			if( !Options.EnableRoundingForValueComparison )
			{
				return difference.IsEqualTo( 0, Tolerance );
			}

			try
			{
				var roundedValue = Math.Round( difference, Options.DecimalPlacesForValueComparison );
				return roundedValue.IsEqualTo( 0, Tolerance );
			}
			catch( Exception ex )
			{
				log4net.LogManager.GetLogger( "MergingInspectionPlanModel" ).Error(
					$"RoundingForValueComparison failed (Value 1: {rightValue} Value 2: {left} " +
					$"Digits: {Options.DecimalPlacesForValueComparison})", ex );
				return difference.IsEqualTo( 0, Tolerance );
			}
		}

		/// <summary>
		/// Both values are converted to UTC first, so the same instant given as local and as UTC
		/// time matches; a right side that is not a DateTime is unequal.
		/// </summary>
		private bool IsEqual( DateTime left, object right )
		{
			return right is DateTime rightValue && rightValue.ToUniversalTime() == left.ToUniversalTime();
		}
		#endregion
	}
}
