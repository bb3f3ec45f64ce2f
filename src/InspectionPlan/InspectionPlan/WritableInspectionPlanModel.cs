namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using Api.Common.Client;
    using Api.DataService.Rest;
    using Common.IO;
    using Common.Localization;
    using Connection.Models;
    using Connection.Models.Login;
    using Connection.Models.Login.RequestHandlers;
    using DataService.Rest;
    using log4net;
    using QdbInterfaces;

    /// <summary>
    ///     A InspectionPlan that offers editing of the data as well as a live PiWebServer connection.
    /// </summary>
    public class WritableInspectionPlanModel : CombinedInspectionPlanModel
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="WritableInspectionPlanModel" /> class.
        /// </summary>
        public WritableInspectionPlanModel(IQualityDatabaseFactory factory)
            : this(new InspectionPlanModel(factory))
        {
        }

        private IQualityDatabase _DatabaseService;

        /// <summary>
        ///     Enables Versioning
        /// </summary>
        public bool Versioning { get; set; } = true;

        private static readonly ILog Log = LogManager.GetLogger("WritableInspectionPlanModel");

        /// <summary>
        ///     Initializes a new instance of the <see cref="WritableInspectionPlanModel" /> class.
        /// </summary>
        /// <param name="baseModel">The base model.</param>
        public WritableInspectionPlanModel(IAbstractInspectionPlanModel baseModel, ILoginRequestHandler loginRequestHandler = null)
            : base(baseModel, new OfflineInspectionPlanModel(baseModel.QualityDatabaseFactory, false), false)
        {
            if (BaseModel.IsConnected && BaseModel.Connection != null)
            {
                // A database service exists only when the base model is already connected.
                // Otherwise Connect must run before any write method, because they all go through
                // DatabaseService.
                DatabaseService = QualityDatabaseFactory.CreateQualityDatabase(BaseModel.Connection, loginRequestHandler ?? EmptyLoginRequestHandler.Instance, TimeSpan.FromMinutes(30));
            }
        }

        /// <summary>
        ///     Get a value indicating whether the model has changes.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the model has changes; otherwise, <c>false</c>.
        /// </value>
        public bool HasChanges => OverlayModel.HasChanges;

        private IQualityDatabase DatabaseService
        {
            get { return _DatabaseService; }
            set
            {
                // Assigning a new service disposes the previous one, so reconnecting releases the
                // old service. Dispose releases the last one.
                _DatabaseService?.Dispose();
                _DatabaseService = value;
            }
        }

        /// <summary>
        ///     Adds a new <see cref="SimpleInspectionPlanEntity" /> to the model.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="versionInfo">Comment</param>
        /// <param name="saveUpdateAttributes">if true save update attributes</param>
        public Task Add(SimpleInspectionPlanEntity entity, VersionInfo versionInfo = null, bool saveUpdateAttributes = false)
        {
            return AddRange(new[] { entity }, versionInfo, saveUpdateAttributes);
        }

        /// <summary>
        ///     Adds a range of entities.
        /// </summary>
        /// <param name="entities">Entities that should be added</param>
        /// <param name="versionInfo">Comment</param>
        /// <param name="saveUpdateAttributes">if true save update attributes</param>
        public async Task AddRange(IEnumerable<SimpleInspectionPlanEntity> entities, VersionInfo versionInfo = null, bool saveUpdateAttributes = false)
        {
            // A null configuration, null input or empty input returns without any server call or
            // refresh.
            if (Configuration == null || entities == null)
            {
                return;
            }

            // Converted once, so the same objects receive the comment and the update attributes
            // and are then sent to the server.
            var allItems = entities.Select(e => e.ToInspectionPlanBase()).ToList();
            if (allItems.Count == 0)
            {
                return;
            }

            // The comment is set only when versioning is configured. A null versionInfo writes a
            // null comment. The Versioning property is a separate switch passed to the server
            // calls.
            if (Configuration.VersioningType != VersioningType.None)
            {
                allItems.ForEach(item => item.Comment = versionInfo?.Comment);
            }

            var changeDateTime = Configuration.GetDefinition(1506);
            var changeUser = Configuration.GetDefinition(1507);

            // The stamp goes only onto new parts, and only when the global setting, the caller
            // flag and both attribute definitions are all present.
            if (InspectionPlanConfiguration.Configuration.SaveUpdateAttributesToPart && saveUpdateAttributes && changeUser != null && changeDateTime != null)
            {
                foreach (var entity in allItems.Where(entity => entity is InspectionPlanPart))
                {
                    entity[changeUser.Key] = Environment.UserName;
                    // The time is stored as UTC in XML schema dateTime form with a trailing Z.
                    entity[changeDateTime.Key] = XmlConvert.ToString(DateTime.Now.ToUniversalTime(), XmlDateTimeSerializationMode.Utc);
                }
            }

            using (Notifier.PushMessage(ResourceHelper.Format<WritableInspectionPlanModel>("InsertingEntities", allItems.Count)))
            {
                // Parts are sent before characteristics. Keep this order when a batch holds a new
                // part and characteristics below it.
                if (allItems.Any(i => i.Path.Type == InspectionPlanEntity.Part))
                {
                    await DatabaseService.DataServiceRest.CreateParts(allItems.OfType<InspectionPlanPart>().ToArray(), Versioning).ConfigureAwait(false);
                }

                if (allItems.Any(i => i.Path.Type == InspectionPlanEntity.Characteristic))
                {
                    await DatabaseService.DataServiceRest.CreateCharacteristics(allItems.OfType<InspectionPlanCharacteristic>().ToArray(), Versioning).ConfigureAwait(false);
                }
            }
            // The parents of all added entities are reduced to the topmost distinct paths, so each
            // subtree is stamped and refreshed once.
            var changedParents = RemoveDuplicateParentPaths(allItems.Select(e => e.Path.ParentPath).Distinct().ToArray()).FindParentParts();

            if (InspectionPlanConfiguration.Configuration.SaveUpdateAttributesToPart && saveUpdateAttributes)
            {
                await WriteUpdateAttributesToParentPart(changedParents, versionInfo).ConfigureAwait(false);
            }

            RefreshParts(changedParents);
        }

        /// <summary>
        ///     Delete the specified path from the model.
        /// </summary>
        /// <param name="path">The path.</param>
        public Task Delete(PathInformation path)
        {
            return DeleteRange(new[] { path });
        }

        /// <summary>
        ///     Clears all the data of a part except everything that is exempt of the clear.
        /// </summary>
        /// <param name="part">The path of the part whose children should be removed</param>
        /// <param name="keepEntitieses">Specifies what shall not be removed of the part or the children</param>
        public async Task ClearPart(PathInformation part, IEnumerable<ClearPartKeepEntities> keepEntitieses, CancellationToken ct = default)
        {
            // Unknown parts are ignored. Only the cleared part is refreshed afterwards.
            var entity = this[part];
            if (entity == null)
            {
                return;
            }

            await DatabaseService.DataServiceRest.ClearPart(entity.Uuid, keepEntitieses, ct).ConfigureAwait(false);
            RefreshParts(part);
        }

        /// <summary>
        ///     Deletes a range of paths from the model.
        /// </summary>
        /// <param name="paths2Delete">The paths to delete.</param>
        /// <param name="versionInfo">Version Information</param>
        public async Task DeleteRange(PathInformation[] paths2Delete, VersionInfo versionInfo = null, bool saveUpdateAttributes = false)
        {
            if (Configuration == null)
            {
                return;
            }

            Log.Debug($"Deleting {paths2Delete.Length} items.");

            // start query first, otherwise lazy loading will fetch all data instead of just the relevant ones
            var entitiesToDelete = paths2Delete.Where(p => !paths2Delete.Contains(p.ParentPath))
                .Select(p => this[p])
                .GroupBy(e => e.Type);
            using (Notifier.PushMessage(ResourceHelper.Format<WritableInspectionPlanModel>("DeletingEntities", paths2Delete.Length)))
            {
                foreach (var item in entitiesToDelete)
                {
                    if (item.Key == InspectionPlanEntity.Part)
                    {
                        await DatabaseService.DataServiceRest.DeleteParts(item.Select(e => e.Uuid).ToArray()).ConfigureAwait(false);
                    }
                    else
                    {
                        await DatabaseService.DataServiceRest.DeleteCharacteristics(item.Select(e => e.Uuid).ToArray()).ConfigureAwait(false);
                    }
                }
            }

            // Overlay entries are removed for every requested path, including the ones skipped
            // above, so their pending edits do not survive the delete.
            foreach (var path in paths2Delete)
            {
                OverlayModel.Remove(path);
            }

            var changedParents = RemoveDuplicateParentPaths(paths2Delete.Select(path => path.ParentPath).Distinct().ToArray()).FindParentParts();

            if (InspectionPlanConfiguration.Configuration.SaveUpdateAttributesToPart && saveUpdateAttributes)
            {
                await WriteUpdateAttributesToParentPart(changedParents, versionInfo).ConfigureAwait(false);
            }

            RefreshParts(changedParents);
        }

        /// <summary>
        ///     Renames the specified entity.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="name">The name.</param>
        /// <param name="versionInfo">Version Information</param>
        /// <returns>The new path of the entity.</returns>
        public async Task<PathInformation> Rename(PathInformation path, string name, VersionInfo versionInfo = null, bool saveUpdateAttributes = false)
        {
            // The unchanged path is returned when disconnected, for the root, for the same name,
            // or when the entity is not in the base model.
            if (!IsConnected || path.IsRoot || path.Name == name)
            {
                return path;
            }

            // Built from the base model rather than the overlay, so uncommitted attribute edits of
            // this entity are not sent with the rename. They stay in the overlay and follow it to
            // the new path.
            var original = BaseModel[path];
            if (original == null)
            {
                return path;
            }

            var newEntity = new SimpleInspectionPlanEntity(original, path.ParentPath + new PathInformation(new PathElement(path.Type, name)));
            if (Configuration.VersioningType != VersioningType.None)
            {
                newEntity.Comment = versionInfo?.Comment;
            }

            using (Notifier.PushMessage(ResourceHelper.Get(typeof(WritableInspectionPlanModel), "RenamingEntity")))
            {
                if (newEntity.Type == InspectionPlanEntity.Part)
                {
                    await DatabaseService.DataServiceRest.UpdateParts(new[] { (InspectionPlanPart)newEntity.ToInspectionPlanBase() }, Versioning).ConfigureAwait(false);
                }
                else
                {
                    await DatabaseService.DataServiceRest.UpdateCharacteristics(new[] { (InspectionPlanCharacteristic)newEntity.ToInspectionPlanBase() }, Versioning).ConfigureAwait(false);
                }

                if (InspectionPlanConfiguration.Configuration.SaveUpdateAttributesToPart && saveUpdateAttributes)
                {
                    await WriteUpdateAttributesToParentPart(new[] { newEntity.Path.ParentPartPath }, versionInfo).ConfigureAwait(false);
                }

                // Renamed in the overlay only after the server update succeeds, so a failed server
                // call leaves the overlay under the old path.
                OverlayModel.Rename(path, name);

                RefreshParts(path.ParentPartPath);

                return newEntity.Path;
            }
        }

        /// <summary>
        ///     Moves the specified path into the new target.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="target">The target.</param>
        /// <param name="versionInfo">Version Information</param>
        /// <returns>An awaitable task to wait for the finished move operation</returns>
        /// <exception cref="ArgumentNullException">target</exception>
        public Task Move(PathInformation path, PathInformation target, VersionInfo versionInfo = null, bool saveUpdateAttributes = false)
        {
            // Moving an entity into its current parent returns at once, without the checks
            // MoveAsync performs.
            if (target == path.ParentPath)
            {
                return Task.CompletedTask;
            }
            return MoveAsync(new[] { path }, target, versionInfo, saveUpdateAttributes);
        }

        /// <summary>
        ///     Moves the specified entities into a new target.
        /// </summary>
        /// <param name="sources">Entities that should be moved</param>
        /// <param name="target">the target inspection plan entity</param>
        /// <param name="versionInfo">Version Information</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the work</param>
        /// <exception cref="ArgumentNullException">sources</exception>
        /// <exception cref="ArgumentNullException">target</exception>
        public async Task MoveAsync(IReadOnlyCollection<PathInformation> sources, PathInformation target, VersionInfo versionInfo = null, bool saveUpdateAttributes = false, CancellationToken cancellationToken = default)
        {
            if (sources == null)
            {
                throw new ArgumentNullException(nameof(sources));
            }
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            if (Configuration == null)
            {
                return;
            }

            var partPaths = new HashSet<PathInformation>();
            // Every source is validated before anything is changed, so one invalid source rejects
            // the whole batch.
            foreach (var source in sources)
            {
                if (source == null)
                {
                    throw new ArgumentException("source contained null");
                }
                if (source == target)
                {
                    throw new InvalidOperationException(ResourceHelper.Get<WritableInspectionPlanModel>("MovingToSelf_Error"));
                }

                if (target.IsBelow(source))
                {
                    throw new InvalidOperationException(ResourceHelper.Get<WritableInspectionPlanModel>("MovingToChild_Error"));
                }

                partPaths.Add(source.ParentPartPath);
            }

            // A part target is refreshed itself. Any other target refreshes its parent part.
            partPaths.Add(target.Type == InspectionPlanEntity.Part ? target : target.ParentPartPath);

            using (Notifier.PushMessage(ResourceHelper.Format<WritableInspectionPlanModel>("MovingEntities", sources.Count)))
            {
                var (parts, movedChars) = await MoveOverlayEntitiesAsync(sources, target, versionInfo?.Comment, cancellationToken).ConfigureAwait(false);

                if (parts.Any())
                {
                    await DatabaseService.DataServiceRest.UpdateParts(parts, Versioning, cancellationToken).ConfigureAwait(false);
                }

                if (movedChars.Any())
                {
                    await DatabaseService.DataServiceRest.UpdateCharacteristics(movedChars,
                        Versioning,
                        cancellationToken).ConfigureAwait(false);
                }

                if (InspectionPlanConfiguration.Configuration.SaveUpdateAttributesToPart && saveUpdateAttributes)
                {
                    await WriteUpdateAttributesToParentPart(partPaths, versionInfo).ConfigureAwait(false);
                }

                // Cancellation here takes effect after the server writes have finished, so those
                // writes stay and only the refresh is skipped.
                cancellationToken.ThrowIfCancellationRequested();

                RefreshParts(partPaths.ToArray());
            }
        }

        /// <summary>
        /// Runs on the thread pool. Each source's overlay entry is moved only after its server
        /// entity is queued and cancellation is checked, so a cancelled run leaves earlier sources
        /// moved in the overlay while the server receives none of them.
        /// </summary>
        private Task<(InspectionPlanPart[] Parts, InspectionPlanCharacteristic[] Characteristics)> MoveOverlayEntitiesAsync(IEnumerable<PathInformation> sources, PathInformation target, string versionInfoComment, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                var parts = new List<InspectionPlanPart>();
                var chars = new List<InspectionPlanCharacteristic>();

                // Makes sure the target has an overlay entry before anything is moved into it, so
                // the overlay can hold the moved children.
                CreateOverlayEntity(this[target]);

                foreach (var source in sources)
                {
                    Log.Debug("Moving '" + source + "' to '" + target + "'");

                    var entity = this[source].ToInspectionPlanBase();
                    if (versionInfoComment != null)
                    {
                        entity.Comment = versionInfoComment;
                    }

                    // The moved entity keeps its own last path element and is placed directly
                    // under the target. For example, /A/B/c moved to /X becomes /X/c.
                    entity.Path = PathInformation.Combine(target, entity.Path.Last());

                    // An entity that is neither a part nor a characteristic is still moved in the
                    // overlay but is never sent to the server.
                    switch (entity)
                    {
                        case InspectionPlanPart part:
                            parts.Add(part);
                            break;
                        case InspectionPlanCharacteristic characteristic:
                            chars.Add(characteristic);
                            break;
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    OverlayModel.Move(source, target);
                }

                return (parts.ToArray(), chars.ToArray());
            }, cancellationToken);
        }

        /// <summary>
        /// Sets a value to the attribute for the given entity.
        /// </summary>
        /// <param name="entity">The inspection plan entity whose attribute value is changed</param>
        /// <param name="key">The attribute key of the attribute whose value is changed</param>
        /// <param name="value">The new attribute value</param>
        public void SetAttributeValue(IInspectionPlanEntity entity, ushort key, object value)
        {
            CreateOverlayEntity(entity)[key] = value;
            RaiseAttributesChanged(new AttributeEventArgs(key));
        }

        private SimpleInspectionPlanEntity CreateOverlayEntity(IInspectionPlanEntity entity)
        {
            // The overlay copy is created on first edit and reused afterwards, so repeated edits
            // accumulate in one entity.
            var overlayEntity = (SimpleInspectionPlanEntity)OverlayModel[entity.Path];
            if (overlayEntity == null)
            {
                overlayEntity = new SimpleInspectionPlanEntity(entity);
                OverlayModel.Add(overlayEntity);
            }
            return overlayEntity;
        }

        /// <summary>
        /// Updates all attributes of the entities.
        /// </summary>
        /// <param name="entities">The enumerable of entities whose attributes are to be updated</param>
        public void UpdateAttributes(IEnumerable<IInspectionPlanEntity> entities)
        {
            if (Configuration == null)
            {
                return;
            }

            var changedAttributes = new HashSet<ushort>();
            foreach (var entity in entities)
            {
                var newEntity = (SimpleInspectionPlanEntity)OverlayModel[entity.Path];
                if (newEntity == null)
                {
                    newEntity = new SimpleInspectionPlanEntity(entity);
                    OverlayModel.Add(newEntity);
                }

                // Every configured attribute for the entity type is copied, not only the differing
                // ones, and all of their keys are reported as changed.
                foreach (var definition in entity.Type == InspectionPlanEntity.Part ? Configuration.PartAttributes : Configuration.CharacteristicAttributes)
                {
                    changedAttributes.Add(definition.Key);
                    newEntity[definition.Key] = entity[definition.Key];
                }
            }

            RaiseAttributesChanged(new AttributeEventArgs(changedAttributes.ToArray()));
        }

        /// <summary>
        ///     Commits the changes which were made to the <see cref="InspectionPlanModel" />.
        /// </summary>
        /// <param name="versionInfo">Comment</param>
        /// <param name="path">
        ///     If path is specified the changes of the path only will be committed otherwise all changes will be
        ///     committed.
        /// </param>
        public void CommitChanges(VersionInfo versionInfo, bool saveUpdateAttributes = false, PathInformation path = null)
        {
            if (!IsConnected || !HasChanges)
            {
                return;
            }

            var changedParts = new List<InspectionPlanPart>();
            var changedCharacteristics = new List<InspectionPlanCharacteristic>();
            var changedParents = new HashSet<PathInformation>();

            foreach (var entity in OverlayModel.GetAllOfflineEntities())
            {
                // Only an exact path match is committed. Descendants of the path are not included.
                if (path != null && path != entity.Path)
                {
                    continue;
                }

                var dataServiceBaseEntity = this[entity.Path].ToInspectionPlanBase();

                if (Configuration.VersioningType != VersioningType.None)
                {
                    dataServiceBaseEntity.Comment = versionInfo?.Comment;
                }

                if (dataServiceBaseEntity is InspectionPlanPart changedPart)
                {
                    changedParts.Add(changedPart);
                }
                else
                {
                    changedCharacteristics.Add((InspectionPlanCharacteristic)dataServiceBaseEntity);
                }

                // A part counts as its own changed parent. A characteristic counts towards its
                // nearest parent part.
                changedParents.Add(entity.Type == InspectionPlanEntity.Part ? dataServiceBaseEntity.Path : dataServiceBaseEntity.Path.ParentPartPath);
            }

            using (Notifier.PushMessage(ResourceHelper.Format<WritableInspectionPlanModel>("WritingAttributeChanges", changedParts.Count + changedCharacteristics.Count)))
            {
                if (changedParts.Any())
                {
                    // This call blocks the caller until the server call completes.
                    DatabaseService.DataServiceRest.UpdateParts(changedParts.ToArray(), Versioning).ConfigureAwait(false).GetAwaiter().GetResult();
                }

                if (changedCharacteristics.Any())
                {
                    DatabaseService.DataServiceRest.UpdateCharacteristics(changedCharacteristics.ToArray(), Versioning).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }

            if (InspectionPlanConfiguration.Configuration.SaveUpdateAttributesToPart && saveUpdateAttributes)
            {
                WriteUpdateAttributesToParentPart(changedParents, versionInfo).ConfigureAwait(false).GetAwaiter().GetResult();
            }

            // The overlay is cleared only after all server writes return. If a server call throws,
            // the pending edits remain and can be committed again.
            if (path != null)
            {
                RevertChanges(path);
            }
            else
            {
                RevertChanges();
            }
            RefreshParts(changedParents.ToArray());
        }

        /// <summary>
        /// Commit the changes of one entity to base model async.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="versionInfo">Version Information</param>
        public async Task CommitChangesAsync(PathInformation path, VersionInfo versionInfo, bool saveUpdateAttributes = false)
        {
            if (!IsConnected)
            {
                return;
            }

            var entity = OverlayModel[path];
            if (entity == null)
            {
                return;
            }

            // A null conversion leaves the overlay entry in place, and nothing is written.
            var baseEntity = this[entity.Path].ToInspectionPlanBase();
            if (baseEntity == null)
            {
                return;
            }

            // The parent part is worked out before the server call, so it is still known after
            // RevertChanges removes the overlay entry.
            var parentPart = entity.Type == InspectionPlanEntity.Part ? baseEntity.Path : baseEntity.Path.ParentPartPath;

            if (Configuration.VersioningType != VersioningType.None)
            {
                baseEntity.Comment = versionInfo?.Comment;
            }

            using (Notifier.PushMessage(ResourceHelper.Format<WritableInspectionPlanModel>("WritingAttributeChanges", 1)))
            {
                switch (baseEntity)
                {
                    case InspectionPlanPart part:
                        await DatabaseService.DataServiceRest.UpdateParts(new[] { part }, Versioning).ConfigureAwait(false);
                        break;
                    case InspectionPlanCharacteristic characteristic:
                        await DatabaseService.DataServiceRest.UpdateCharacteristics(new[] { characteristic }, Versioning).ConfigureAwait(false);
                        break;
                }
            }

            if (InspectionPlanConfiguration.Configuration.SaveUpdateAttributesToPart && saveUpdateAttributes)
            {
                await WriteUpdateAttributesToParentPart(new[] { parentPart }, versionInfo).ConfigureAwait(false);
            }

            RevertChanges(path);
            RefreshParts(parentPart);
        }

        /// <summary>
        ///     Reverts the the changes made to the <see cref="InspectionPlanModel" />.
        /// </summary>
        public void RevertChanges()
        {
            if (!IsConnected || !HasChanges)
            {
                return;
            }

            OverlayModel.Clear();
            // Raised on the root so listeners reload the whole tree.
            RaiseItemsChanged(new PathEventArgs(PathInformation.Root));
        }

        /// <summary>
        ///     Reverts the the changes made to specified path.
        /// </summary>
        /// <param name="path">The path to revert.</param>
        public void RevertChanges(PathInformation path)
        {
            // Nothing happens when disconnected or when the path has no pending edits.
            if (!IsConnected || OverlayModel[path] == null)
            {
                return;
            }

            OverlayModel.Remove(path);
            RaiseItemsChanged(new PathEventArgs(path));
        }

        /// <summary>
        ///     Gets the keys for all atttributes that were changed.
        /// </summary>
        /// <returns>
        ///     An array with the keys of all changed attributes.
        /// </returns>
        public ushort[] GetChangedAttributeKeys()
        {
            if (!IsConnected)
            {
                return new ushort[0];
            }

            var changedKeys = new HashSet<ushort>();
            foreach (var entity in OverlayModel.GetAllOfflineEntities())
            {
                var baseEntity = BaseModel[entity.Path];

                // Entities with no base counterpart are skipped, so attributes of entities that
                // exist only in the overlay are never reported.
                if (baseEntity == null)
                {
                    continue;
                }

                foreach (var attribute in entity.GetAllAttributes())
                {
                    // Equals compares boxed values by value, so an attribute set back to its base
                    // value does not count as changed.
                    if (!changedKeys.Contains(attribute.Key) && !Equals(attribute.Value, baseEntity[attribute.Key]))
                    {
                        changedKeys.Add(attribute.Key);
                    }
                }
            }
            return changedKeys.ToArray();
        }

        /// <summary>
        ///     Returns a value indicating whether the attribute for the given path is changed.
        /// </summary>
        /// <param name="path">Path</param>
        /// <param name="key">Attribute key</param>
        /// <returns>
        ///     <c>true</c> if the attribute is changed; otherwise, <c>false</c>.
        /// </returns>
        public bool IsChanged(PathInformation path, ushort key)
        {
            var entity = OverlayModel[path];
            if (entity == null)
            {
                return false;
            }
            // When the base entity is missing, the overlay value is compared with null.
            return !Equals(BaseModel[path]?[key], entity[key]);
        }

        /// <summary>
        ///     Connect to the server using a new connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <exception cref="ArgumentNullException">connection</exception>
        /// <exception cref="ApplicationException">This model is already connected. Disconnect first.</exception>
        /// <exception cref="MarkException">Connecting to server "{options.Connection.ServerAddress}" failed.</exception>
        public override void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler)
        {
            // The new service replaces and disposes the previous one before the base model
            // connects.
            DatabaseService = QualityDatabaseFactory.CreateQualityDatabase(connection, loginRequestHandler, TimeSpan.FromMinutes(30));
            BaseModel.Connect(connection, loginRequestHandler);

            // Pending edits from any earlier connection are discarded once connected.
            RevertChanges();
        }

        /// <summary>
        ///     Disconnect from the connected PiWebServer instance.
        /// </summary>
        public override void Disconnect()
        {
            // Only the base model disconnects. The database service is kept until the next Connect
            // or Dispose.
            BaseModel.Disconnect();
        }

        /// <summary>
        /// Updates the attributes of the parent parts of all given paths.
        /// </summary>
        /// <param name="partPaths">Array with paths for update</param>
        public void RefreshParts(params PathInformation[] partPaths)
        {
            ((InspectionPlanModel)BaseModel).RefreshParts(true, partPaths);
        }

        /// <summary>
        /// Removes all paths which have already a parent part in the array.
        /// </summary>
        /// <param name="allParents">An array with paths that should be pruned.</param>
        /// <returns>An array with paths from the input array which does not have a parent part in the array.</returns>
        /// <remarks>
        ///     Example:
        ///     allParents = [/CT/Da.Bi.1/, /CT/Da.Bi.1/AfterSpr~Da.Bi.1, /CT/Da.Bi.1/AfterSpr~Da.Bi.1/AfterSpr~Da.Bi.1]
        ///     result = [/CT/Da.Bi.1/]
        ///     Explanation:
        ///     The path /CT/Da.Bi.1/ is the parent of path /CT/Da.Bi.1/AfterSpr~Da.Bi.1
        ///     and AfterSpr~Da.Bi.1 is the parent of /CT/Da.Bi.1/AfterSpr~Da.Bi.1/AfterSpr~Da.Bi.1
        /// </remarks>
        public static PathInformation[] RemoveDuplicateParentPaths(PathInformation[] allParents)
        {
            // If any input path is the root, the result is just [Root]. Otherwise a path is
            // dropped when any proper ancestor other than the root is also in the input. For
            // example, [/a, /a/b, /c] becomes [/a, /c].
            var parents = new HashSet<PathInformation>(allParents);

            foreach (var path in allParents)
            {
                if (path.IsRoot)
                {
                    parents.Clear();
                    parents.Add(PathInformation.Root);
                    break;
                }

                // The ancestor walk stops before reaching the root, so the root itself is never
                // treated as a covering parent here.
                PathInformation parent = path.ParentPath;
                do
                {
                    if (parents.Contains(parent))
                    {
                        parents.Remove(path);
                        break;
                    }
                    parent = parent.ParentPath;
                } while (!parent.IsRoot);
            }
            return parents.ToArray();
        }

        private async Task WriteUpdateAttributesToParentPart(IEnumerable<PathInformation> changedParents, VersionInfo versionInfo)
        {
            if (Configuration == null)
            {
                return;
            }

            // These definitions differ from the ones AddRange writes onto new parts. Without both
            // of them nothing is stamped.
            var changedDate = Configuration.GetDefinition(1508);
            var changedBy = Configuration.GetDefinition(1509);

            if (changedBy == null || changedDate == null)
            {
                return;
            }

            foreach (var path in changedParents)
            {
                var parentEntityItem = this[path];
                // Missing paths and the root are skipped. Any other path is cast to a part, so
                // callers must pass part paths.
                if (parentEntityItem != null && !parentEntityItem.Path.IsRoot)
                {
                    var parentEntity = (InspectionPlanPart)parentEntityItem.ToInspectionPlanBase();
                    parentEntity[changedBy.Key] = Environment.UserName;
                    parentEntity[changedDate.Key] = XmlConvert.ToString(DateTime.Now.ToUniversalTime(), XmlDateTimeSerializationMode.Utc);
                    if (Configuration.VersioningType != VersioningType.None)
                    {
                        parentEntity.Comment = versionInfo?.Comment;
                    }

                    // One server call is made per parent part.
                    await DatabaseService.DataServiceRest.UpdateParts(new[] { parentEntity }, Versioning).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The field is disposed directly because the setter would dispose the old service
                // and then store the new value.
                _DatabaseService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
