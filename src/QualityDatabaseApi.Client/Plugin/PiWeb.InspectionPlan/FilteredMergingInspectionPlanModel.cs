/*
 * Filters a merging inspection plan model so that only entities whose merge status matches the
 * selected display flags are visible. Status comes from the merging model. Unchanged leaves are
 * split further by whether the overlay model holds them, and an explicit set of dropped paths can
 * be shown regardless of status. Changing the flags or the dropped set marks the root dirty and
 * raises ItemsChanged for it, so visibility is evaluated again.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    public class FilteredMergingInspectionPlanModel : AbstractFilteringInspectionPlanModel
    {
        private MerginModelDisplayModes _DisplayModes;
        private ISet<PathInformation> _DroppedPaths = new HashSet<PathInformation>();

        public FilteredMergingInspectionPlanModel(MergingInspectionPlanModel baseModel) : base(baseModel) { }

        /// <summary>
        /// The constructor accepts only a MergingInspectionPlanModel as base, and this cast relies
        /// on that.
        /// </summary>
        public MergingInspectionPlanModel MergingModel => (MergingInspectionPlanModel)BaseModel;

        public MerginModelDisplayModes DisplayModes
        {
            get { return _DisplayModes; }
            set
            {
                if (value != _DisplayModes)
                {
                    _DisplayModes = value;
                    MarkDirty(PathInformation.Root);
                    RaiseItemsChanged(new PathEventArgs(PathInformation.Root));
                }
            }
        }

        public ISet<PathInformation> DroppedPaths
        {
            get { return _DroppedPaths; }
            set
            {
                // Unlike DisplayModes, assigning always refreshes, even with the same set, and
                // null becomes an empty set; changing the returned set's contents does not
                // refresh.
                _DroppedPaths = value ?? new HashSet<PathInformation>();
                MarkDirty(PathInformation.Root);
                RaiseItemsChanged(new PathEventArgs(PathInformation.Root));
            }
        }

        public bool ShowAllInspectionPlanEntities { get; set; }

        protected override bool IsVisible(IInspectionPlanEntity entity)
        {
            // With no display flags everything is hidden, even when ShowAllInspectionPlanEntities
            // is set.
            if (DisplayModes == MerginModelDisplayModes.None) return false;
            if (ShowAllInspectionPlanEntities) return true;

            var path = entity.Path;
            var entityStatus = MergingModel.GetEntityStatus(path, true, false);

            // A node whose subtree has changes stays visible if either new or changed items are
            // shown.
            if (entityStatus == MergedItemStatus.NodeOrChildHasChange)
            {
                return (DisplayModes & MerginModelDisplayModes.DisplayNewItems) == MerginModelDisplayModes.DisplayNewItems
                       || (DisplayModes & MerginModelDisplayModes.DisplayChangedItems) == MerginModelDisplayModes.DisplayChangedItems;
            }

            if (entityStatus == MergedItemStatus.NewItem && (DisplayModes & MerginModelDisplayModes.DisplayNewItems) == MerginModelDisplayModes.DisplayNewItems)
                return true;

            if (entityStatus == MergedItemStatus.MergedItem && (DisplayModes & MerginModelDisplayModes.DisplayChangedItems) == MerginModelDisplayModes.DisplayChangedItems)
                return true;

            // Unchanged items show only as leaves of the base model, and which flag applies
            // depends on whether the overlay model has an entity at that path.
            if (entityStatus == MergedItemStatus.UnchangedItem)
            {
                var overlayEntity = MergingModel.OverlayModel[path];
                if ((DisplayModes & MerginModelDisplayModes.DisplayUnchangedInFileItems) == MerginModelDisplayModes.DisplayUnchangedInFileItems
                    && overlayEntity != null && !HasPathDescendants(path))
                {
                    return true;
                }

                if ((DisplayModes & MerginModelDisplayModes.DisplayUnchangedNotInFileItems) == MerginModelDisplayModes.DisplayUnchangedNotInFileItems
                    && overlayEntity == null && !HasPathDescendants(path))
                {
                    return true;
                }
            }

            // Checked last, so a dropped path shows even when its status matched no flag above;
            // e.g. with only DisplayChangedItems set, a NewItem is visible only if it is in
            // DroppedPaths.
            if ((DisplayModes & MerginModelDisplayModes.DisplayDroppedItems) == MerginModelDisplayModes.DisplayDroppedItems
                && _DroppedPaths.Any() && _DroppedPaths.Contains(path))
            {
                return true;
            }

            return false;
        }

        private bool HasPathDescendants(PathInformation path)
        {
            // Any() stops at the first descendant found, so the breadth-first enumeration does not
            // run to the end.
            return BaseModel.EnumerateDescendants(path, EnumerationMode.AllBreadthFirst, false, false).Any();
        }
    }
}
