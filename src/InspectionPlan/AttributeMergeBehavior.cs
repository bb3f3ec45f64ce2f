namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    #region using

    #endregion

    /// <summary>
    /// Specifies how attributes should be merged.
    /// </summary>
    public enum AttributeMergeBehavior
    {
        /// <summary>
        /// Every attribute gets merged.
        /// </summary>
        MergeAllAttributes,

        /// <summary>
        /// The custom attribute list gets merged.
        /// </summary>
        Custom,
    }
}
