namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    /// <summary>
    ///     Specifies how items should be compared to other ones.
    /// </summary>
    public enum HierarchicalCompareMode
    {
        /// <summary>
        ///     Sorts parts and characteristics as they would appear in a flat list.
        /// </summary>
        Flat,

        /// <summary>
        ///     Parts are sorted above their children.
        /// </summary>
        /// <remarks>
        ///     This does not sort parts with less depth before parts with more depth.
        /// </remarks>
        Hierarchical
    }
}
