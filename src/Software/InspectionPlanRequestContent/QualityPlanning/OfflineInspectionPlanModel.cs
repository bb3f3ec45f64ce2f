namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Api.Common;
    using Api.Common.Client;
    using Api.Common.Data;
    using Api.DataService.Rest;
    using Connection.Models;
    using DataService.Rest;
    using JetBrains.Annotations;
    using RawData;
    using Serialization.Xml;

    /// <summary>
    /// This class represents an offline inspection plan with all its parts and characteristics.
    /// </summary>
    public sealed class OfflineInspectionPlanModel : AbstractInspectionPlanModel
    {
        /// <summary>
        /// Only the first constructor can set this; the others leave it false. It is read only
        /// after Deserialize.
        /// </summary>
        private readonly bool _AlwaysUseDefaultConfiguration;
        private CachingInspectionPlanModelHelper _Cache = new CachingInspectionPlanModelHelper();
        /// <summary>
        /// Without a configuration argument, instances start from the shared static defaults.
        /// Static initializers finish before any instance field initializer runs, so these are
        /// never null here.
        /// </summary>
        private Api.DataService.Rest.Configuration _Configuration = DefaultConfiguration;
        private CatalogCollection _Catalogs = DefaultCatalogs;
        private ServiceInformation _ServiceInformation = new ServiceInformation();
        private InterfaceVersionRange _InterfaceVersionRange = new InterfaceVersionRange();

        private static readonly CatalogCollection DefaultCatalogs = new CatalogCollection();

        /// <summary>
        /// This single instance is shared by every model that uses the default. It has versioning
        /// off, no part attributes and six characteristic attributes.
        /// </summary>
        private static readonly Api.DataService.Rest.Configuration DefaultConfiguration = new Api.DataService.Rest.Configuration
        {
            VersioningType = VersioningType.Off,
            PartAttributes = new AbstractAttributeDefinition[] { },
            CharacteristicAttributes = new AbstractAttributeDefinition[]
            {
                new AttributeDefinition
                {
                    // Formula is the only alphanumeric attribute and is limited to 256 characters;
                    // the other five are floats.
                    Key = WellKnownEntityAttributes.Characteristic.Formula,
                    Description = ".formula",
                    LengthSpecified = true,
                    Length = 256,
                    Type = AttributeType.AlphaNumeric
                },
                new AttributeDefinition
                {
                    Key = WellKnownEntityAttributes.Characteristic.Nominal,
                    Description = ".nominal",
                    Type = AttributeType.Float
                },
                new AttributeDefinition
                {
                    Key = WellKnownEntityAttributes.Characteristic.LowerTolerance,
                    Description = ".lowerTol",
                    Type = AttributeType.Float
                },
                new AttributeDefinition
                {
                    Key = WellKnownEntityAttributes.Characteristic.UpperTolerance,
                    Description = ".upperTol",
                    Type = AttributeType.Float
                },
                new AttributeDefinition
                {
                    Key = WellKnownEntityAttributes.Characteristic.LowerSpecificationLimit,
                    Description = ".lowerLimit",
                    Type = AttributeType.Float
                },
                new AttributeDefinition
                {
                    Key = WellKnownEntityAttributes.Characteristic.UpperSpecificationLimit,
                    Description = ".upperLimit",
                    Type = AttributeType.Float
                }
            }
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineInspectionPlanModel"/> class.
        /// </summary>
        /// <param name="factory">A factory to create a quality database object</param>
        /// <param name="alwaysUseDefaultConfiguration">if set to <c>true</c> [always use default configuration].</param>
        public OfflineInspectionPlanModel([NotNull] IQualityDatabaseFactory factory, bool alwaysUseDefaultConfiguration = false)
            : base(factory)
        {
            _AlwaysUseDefaultConfiguration = alwaysUseDefaultConfiguration;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineInspectionPlanModel"/> class.
        /// </summary>
        /// <param name="factory">A factory to create a quality database object</param>
        /// <param name="configuration">The server configuration data of loaded inspection plan</param>
        public OfflineInspectionPlanModel([NotNull] IQualityDatabaseFactory factory, [NotNull] Api.DataService.Rest.Configuration configuration)
            : base(factory)
        {
            _Configuration = configuration;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineInspectionPlanModel"/> class.
        /// </summary>
        /// <param name="factory">A factory to create a quality database object</param>
        /// <param name="configuration">The server configuration data of loaded inspection plan</param>
        /// <param name="catalogs">The configured server side catalogs</param>
        public OfflineInspectionPlanModel(
            [NotNull] IQualityDatabaseFactory factory,
            [NotNull] Api.DataService.Rest.Configuration configuration,
            [NotNull] CatalogCollection catalogs) : base(factory)
        {
            _Configuration = configuration;
            _Catalogs = catalogs;
        }

        /// <summary>
        /// Gets an inspection plan entity by path.
        /// </summary>
        /// <param name="path">Path of the inspection plan entity.</param>
        /// <returns>InspectionPlanEntity or null if no entity with the given path exists.</returns>
        public override IInspectionPlanEntity this[PathInformation path]
        {
            // All lookups are answered from the in-memory cache and never reach a server.
            get { return _Cache[path]; }
        }

        /// <summary>
        /// Gets an inspection plan entity by path and date.
        /// </summary>
        /// <param name="path">Path of the inspection plan entity.</param>
        /// <param name="date">The date of the version that should be returned.</param>
        /// <returns>InspectionPlanEntity or null if no entity with the given path exists.</returns>
        public override IInspectionPlanEntity this[PathInformation path, DateTime date]
        {
            get { return _Cache[path, date]; }
        }

        /// <summary>
        /// Gets an inspection plan entity by uuid.
        /// </summary>
        /// <param name="uuid">UUID of the inspection plan entity.</param>
        /// <returns>InspectionPlanEntity or null if no entity with the given uuid exists.</returns>
        public override IInspectionPlanEntity this[Guid uuid]
        {
            get { return _Cache[uuid]; }
        }

        /// <summary>
        /// Gets an inspection plan entity by uuid and date.
        /// </summary>
        /// <param name="uuid">UUID of the inspection plan entity.</param>
        /// <param name="date">The date of the version that should be returned.</param>
        /// <returns>InspectionPlanEntity or null if no entity with the given uuid exists.</returns>
        public override IInspectionPlanEntity this[Guid uuid, DateTime date]
        {
            get { return _Cache[uuid, date]; }
        }

        /// <summary>
        /// Gets the connection to the quality database.
        /// </summary>
        public override DatabaseConnection Connection
        {
            // There is never a connection; Serialize passes this null on to
            // InspectionPlanModel.Initialize.
            get { return null; }
        }

        /// <summary>
        /// Is true if a connection to the quality database could be established, otherwise false. 
        /// </summary>
        public override bool IsConnected => Configuration != null && Catalogs != null;

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public override Api.DataService.Rest.Configuration Configuration => _Configuration;

        /// <summary>
        /// Gets the catalogs.
        /// </summary>
        public override CatalogCollection Catalogs => _Catalogs;

        /// <summary>
        /// Gets the current raw data model.
        /// Will return null, as raw data is only supported in online models.
        /// If the inspection plan is offline and raw data is selected in a client and saved to a workbook, that raw data selection will get lost.
        /// </summary>
        public override RawDataModel RawDataModel
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the server information.
        /// </summary>
        public override ServiceInformation ServiceInformation => _ServiceInformation;

        /// <summary>
        /// Gets the supported interface version range.
        /// </summary>
        public override InterfaceVersionRange InterfaceVersionRange => _InterfaceVersionRange;

        /// <summary>
        /// Gets or sets an comparer for inspection plan entities.
        /// </summary>
        public override InspectionPlanEntityComparer Comparer
        {
            // The comparer is stored on the cache, so replacing the cache would lose it.
            get { return _Cache.Comparer; }
            set { _Cache.Comparer = value; }
        }

        /// <summary>
        /// Offline inspection plan does never support history.
        /// </summary>
        public override bool UseHistory
        {
            get { return false; }
            // Any assignment throws, even assigning false.
            set { throw new InvalidOperationException("An offline inspection plan model does not support inspection plan history."); }
        }

        /// <summary>
        /// Gets an value indicating whether data was loaded.
        /// </summary>
        public bool HasChanges
        {
            // This is true whenever the cache holds at least one entity, whether or not anything
            // was edited.
            get { return _Cache.Count > 0; }
        }

        /// <summary>
        /// Does nothing since the model is offline.
        /// </summary>
        /// <param name="connection">The connection credentials.</param>
        /// <param name="loginRequestHandler">A function which will be called when a login is required.</param>
        public override void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler)
        {
            // Cannot connect in offline mode
        }

        /// <summary>
        /// Does nothing since the model is offline.
        /// </summary>
        public override void Disconnect()
        {
            // Cannot disconnect in offline mode
        }

        /// <summary>
        /// Creates a snapshot from an online inspection plan model.
        /// </summary>
        /// <param name="model">The source model.</param>
        public void CreateSnapshotFrom(AbstractInspectionPlanModel model)
        {
            // Snapshotting itself must return early: Clear below would otherwise empty the source
            // before it is enumerated.
            if (model.Equals(this))
                return;

            // Metadata is taken by reference from the source before its entities are copied.
            _ServiceInformation = model.ServiceInformation;
            _InterfaceVersionRange = model.InterfaceVersionRange;
            _Configuration = model.Configuration;
            _Catalogs = model.Catalogs;

            Clear();

            // The walk starts at root and includes it. Characteristics are always kept. A part is
            // kept only if its children state is known, so parts never expanded in the source are
            // dropped.
            var clone = model
                .EnumerateDescendants(PathInformation.Root, EnumerationMode.AllBreadthFirst, false, true)
                .Where(i =>
                {
                    var hasChildState = model.HasChildren(i.Path);
                    return i.Type == InspectionPlanEntity.Characteristic ||
                           hasChildState != InspectionPlanEntityChildrenState.NotFetchedYet;
                })
                .Select(i => new SimpleInspectionPlanEntity(i));

            // AddRange sorts by path depth anyway, so the breadth-first order is not relied on
            // here.
            AddRange(clone);
        }

        /// <summary>
        /// Returns true if the given path exists in the collection.
        /// </summary>
        public override bool IsCurrent(PathInformation path, uint version, DateTime timeStamp)
        {
            // Version and time stamp are ignored; the only question is whether the path is in the
            // cache.
            return this[path] != null;
        }

        /// <summary>
        /// Gets all children of the given path.
        /// </summary>
        /// <param name="parentPath">Path of the parent inspection plan entity.</param>
        /// <param name="sorted">A value indicating whether the result should be sorted by <see cref="Comparer"/> or not.</param>
        /// <returns>All child inspection plan entities.</returns>
        public override Task<IInspectionPlanEntity[]> GetChildrenAsync(PathInformation parentPath, bool sorted)
        {
            // The work is done synchronously and an already completed task is returned.
            return Task.FromResult(GetChildren(parentPath, sorted));
        }

        /// <summary>
        /// Gets all children of the given path.
        /// </summary>
        /// <param name="parentPath">Path of the parent inspection plan entity.</param>
        /// <param name="sorted">A value indicating whether the result should be sorted by <see cref="Comparer"/> or not.</param>
        /// <returns>All child inspection plan entities.</returns>
        public override IInspectionPlanEntity[] GetChildren(PathInformation parentPath, bool sorted)
        {
            return _Cache.GetChildren(parentPath);
        }

        /// <summary>
        /// Returns <see cref="InspectionPlanEntityChildrenState.HasChildren"/> if the provided path has child elements.
        /// </summary>
        /// <param name="parentPath">The parent path.</param>
        public override InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath)
        {
            return _Cache.HasChildren(parentPath);
        }

        /// <summary>
        /// Returns an <see cref="IEnumerable{IInspectionPlanEntity}"/> containing all fetched descendants of the providedPath.
        /// </summary>
        /// <param name="parentPath">The path whose descendants should be enumerated.</param>
        /// <param name="mode">Specifies how the descendants should be enumerated.</param>
        /// <param name="sorted">Specifies whether the descendants should be sorted or not.</param>
        /// <param name="includeParent">If true the parent will be included in the enumeration.</param>
        public override IEnumerable<IInspectionPlanEntity> EnumerateDescendants(PathInformation parentPath, EnumerationMode mode, bool sorted, bool includeParent = false)
        {
            return _Cache.EnumerateDescendants(parentPath, mode, includeParent);
        }

        /// <summary>
        /// Does nothing since we are already offline.
        /// </summary>
        public override void FetchAll(CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths)
        {
            // Nothing to do here
        }

        /// <summary>
        /// Does nothing since we are already offline.
        /// </summary>
        /// <returns></returns>
        public override Task RefreshCatalogues()
        {
            return CompletedTask.Default;
        }

        /// <summary>
        /// This call will always fail as this model does not support inspection plan history.
        /// </summary>
        public override void FetchHistory(IEnumerable<PathInformation> paths)
        {
            // Unlike FetchAll, which does nothing, this always throws.
            throw new NotImplementedException("Explicitly fetching the history is not supported by an offline inspection plan model!");
        }

        /// <summary>
        /// Clears all entities.
        /// </summary>
        public void Clear()
        {
            _Cache.Clear();
        }

        /// <summary>
        /// Gets all entities from the current offline inspection plan model.
        /// </summary>
        /// <returns>Enumeration of all offline entities.</returns>
        public IEnumerable<SimpleInspectionPlanEntity> GetAllOfflineEntities()
        {
            return _Cache;
        }

        /// <summary>
        /// Adds an entity to the cache.
        /// </summary>
        /// <param name="entity">The entity which should be added.</param>
        public void Add(SimpleInspectionPlanEntity entity)
        {
            // A single ItemsChanged event is raised for the common parent of every parent this
            // call touched.
            var affected = new HashSet<PathInformation>();

            AddInternal(entity, affected);

            RaiseItemsChanged(new PathEventArgs(affected.FindCommonParent()));
        }

        /// <summary>
        /// Adds multiple entities to the cache.
        /// Notice: Entities are ordered by path length in parallel before they are added.
        /// Therefore entities with smaller path length will be added before entities with greater path length.
        /// </summary>
        /// <param name="entities">The entities which should be added.</param>
        public void AddRange(IEnumerable<SimpleInspectionPlanEntity> entities)
        {
            // Null raises no event. An empty sequence still raises one.
            if (entities == null)
                return;

            // Sorting by depth puts parents in the cache before their children, e.g. /a (count 1)
            // before /a/b (count 2). A child then finds its real parent instead of getting a
            // placeholder part. Paths of equal depth come in no fixed order.
            var ordered = entities.AsParallel().OrderBy(p => p.Path.Count);
            var affected = new HashSet<PathInformation>();

            foreach (var newEntity in ordered)
            {
                AddInternal(newEntity, affected);
            }

            RaiseItemsChanged(new PathEventArgs(affected.FindCommonParent()));
        }

        private void AddInternal(SimpleInspectionPlanEntity entity, HashSet<PathInformation> changedParents)
        {
            // Missing ancestors are added first, so the entity never sits under a path that is
            // absent from the cache.
            CreateMissingParentPaths(entity, changedParents);

            // The parent path is recorded, not the entity, because it is the parent's child list
            // that changed.
            changedParents.Add(entity.Path.ParentPath);
            _Cache.Add(entity);
        }

        private void CreateMissingParentPaths(SimpleInspectionPlanEntity entity, HashSet<PathInformation> changedParents)
        {
            var missingParentPath = new List<PathInformation>();

            // The walk climbs until it finds an ancestor in the cache or reaches root. Root is
            // never collected. Paths are gathered deepest first.
            for (var parent = entity.Path.ParentPath;
                this[parent] == null && !parent.IsRoot;
                parent = parent.ParentPath)
            {
                missingParentPath.Add(parent);
            }

            // Reversing gives a top-down order, so each placeholder is in the cache before its own
            // child is checked.
            missingParentPath.Reverse();

            foreach (var missing in missingParentPath)
            {
                // do not fill a missing parent directory with other entities.
                // maybe the parent directory has no access rights.
                if (this[missing.ParentPath] == null) continue;

                // Placeholders are always created as parts. Once one level is skipped, every
                // deeper level is skipped too, because its parent stays missing.
                var pseudoParent = new SimpleInspectionPlanEntity(
                    missing,
                    InspectionPlanEntity.Part);

                _Cache.Add(pseudoParent);
                changedParents.Add(pseudoParent.Path.ParentPath);
            }
        }

        /// <summary>
        /// Removes the item with the given path.
        /// </summary>
        /// <param name="path">The path.</param>
        public void Remove(PathInformation path)
        {
            if (path == null) return;

            var affected = new HashSet<PathInformation>();

            try
            {
                // The event fires from finally even if Remove throws; in that case no parent is
                // recorded.
                _Cache.Remove(path);
                affected.Add(path.ParentPath);
            }
            finally
            {
                RaiseItemsChanged(new PathEventArgs(affected.FindCommonParent()));
            }
        }

        /// <summary>
        /// Renames the item with the given path.
        /// If the item is a characteristic, child items whose name starts with its name will be renamed too.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="newName">The new name of the item.</param>
        public void Rename(PathInformation path, string newName)
        {
            if (path == null) return;

            if (path.Type == InspectionPlanEntity.Characteristic)
            {
                // Only direct children are renamed, and only the matching prefix is replaced. For
                // example, renaming "Bore" to "Hole" turns child "Bore.X" into "Hole.X". Children
                // are renamed while the parent still has its old path.
                foreach (var child in GetChildren(path, false))
                {
                    if (child.Path.Name.StartsWith(path.Name))
                        _Cache.Rename(child.Path, newName + child.Path.Name.Substring(path.Name.Length));
                }
            }

            _Cache.Rename(path, newName);
            // Only the parent's path is reported, so listeners refresh the siblings of the renamed
            // item.
            RaiseItemsChanged(new PathEventArgs(path.ParentPath));
        }

        /// <summary>
        /// Moves the item with the given path to the given target.
        /// </summary>
        /// <param name="path">Inspection plan path which should be moved.</param>
        /// <param name="target">Target directory path.</param>
        public void Move(PathInformation path, PathInformation target)
        {
            if (path == null) return;
            _Cache.Move(path, target);
            // Both the old parent and the target receive a change notification.
            RaiseItemsChanged(new PathEventArgs(new[] { path.ParentPath, target }));
        }

        /// <summary>
        /// Updates entity attributes.
        /// </summary>
        /// <param name="entities">Inspection plan entities with updated attributes.</param>
        public void UpdateAttributes(IEnumerable<IInspectionPlanEntity> entities)
        {
            foreach (var updated in entities)
            {
                // Paths not in the cache are skipped silently.
                var entity = (SimpleInspectionPlanEntity) this[updated.Path];
                if (entity == null) continue;
                // The updated entity's type picks the attribute list. Only keys defined in
                // Configuration are copied; other attributes stay untouched.
                var attributes = updated.Type == InspectionPlanEntity.Part ?
                    Configuration.PartAttributes :
                    Configuration.CharacteristicAttributes;

                foreach (var attribute in attributes)
                {
                    entity[attribute.Key] = updated[attribute.Key];
                }
            }
        }

        /// <summary>
        /// Serializes the collection to the given node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void Serialize(IWritableNode node)
        {
            // Serialization goes through an InspectionPlanModel built from the cache, so the
            // output uses that model's format.
            var offlineModel = new InspectionPlanModel(QualityDatabaseFactory);
            offlineModel.Initialize(
                Connection,
                Configuration,
                Catalogs,
                _Cache.Select(InspectionPlanEntityMappingExtensions.ToInspectionPlanBase),
                null);

            offlineModel.Serialize(node);
        }

        /// <summary>
        /// Desrializes inspection plan data from the given node.
        /// </summary>
        /// <param name="node">Node to deserialize from.</param>
        public void Deserialize(IReadableNode node)
        {
            Clear();

            var offlineModel = new InspectionPlanModel(QualityDatabaseFactory);

            // The second result of Deserialize is discarded.
            offlineModel.Deserialize(node, out var _);

            // Configuration, catalogs and entities are all taken from the deserialized data.
            CreateSnapshotFrom(offlineModel);

            // The defaults are applied after the snapshot because CreateSnapshotFrom overwrites
            // configuration and catalogs.
            if (_AlwaysUseDefaultConfiguration)
            {
                _Configuration = DefaultConfiguration;
                _Catalogs = DefaultCatalogs;
            }
        }

        /// <summary>
        /// One completed task is built when the type is first used and is returned on every call.
        /// </summary>
        private static class CompletedTask
        {
            public static Task Default { get; }

            static CompletedTask()
            {
                var tcs = new TaskCompletionSource<object>();
                // TrySetResult on a fresh source always succeeds, so its result is discarded.
                _ = tcs.TrySetResult(null);
                Default = tcs.Task;
            }
        }
    }
}
