namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    /// <summary>
    /// Indicates what happened to an item while merging.
    /// </summary>
    public enum MergedItemStatus
    {
        /// <summary>
        /// The value is unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The item was created as new by the merge action.
        /// </summary>
        NewItem = 1,
        /// <summary>
        /// The item already existed, and was updated by the merge action.
        /// </summary>
        MergedItem = 2,
        /// <summary>
        /// The item already existed, and was not changed by the merge action.
        /// </summary>
        UnchangedItem = 3,
        /// <summary>
        /// The item itself or one of its descendants was changed or created by the merge action.
        /// </summary>
        NodeOrChildHasChange = 4
    }

    /// <summary>
    /// Specifies which items should be used for diff-display
    /// </summary>
    [System.Flags]
    public enum MerginModelDisplayModes
    {
        /// <summary>
        /// No merge statistics are used.
        /// </summary>
        None = 0,

        /// <summary>
        /// Each value is a distinct power of two, so modes combine; new plus changed items gives 3.
        /// </summary>
        DisplayNewItems = 1,

        DisplayChangedItems = 2,

        DisplayUnchangedInFileItems = 4,

        /// <summary>
        /// Unchanged items are split by whether they are in the file (4) or not (8); both give 12.
        /// </summary>
        DisplayUnchangedNotInFileItems = 8,
        
        /// <summary>
        /// All display flags together give 31.
        /// </summary>
        DisplayDroppedItems = 16
    }
}
