namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    #region using

    using System.Collections.Generic;

    #endregion

    /// <summary>
    ///     An <see cref="IComparer{IInspectionPlanEntity}">IComparer</see> which has an
    ///     <see cref="IComparerBase.BeginSortOperation" />, <see cref="IComparerBase.EndSortOperation" />, and a
    ///     <see cref="IComparerBase.HierarchicalComparingMode" />.
    /// </summary>
    public interface IComparerBase : IComparer<IInspectionPlanEntity>
    {
        /// <summary>
        ///     Gets the hierarchical compare mode.
        /// </summary>
        HierarchicalCompareMode HierarchicalComparingMode { get; }

        /// <summary>
        ///     Begins a sort operation.
        /// </summary>
        /// <param name="itemsToSort">Items which should become sorted.</param>
        void BeginSortOperation( IEnumerable<IInspectionPlanEntity> itemsToSort );

        /// <summary>
        ///     Ends a sort operation.
        /// </summary>
        void EndSortOperation();
    }
}
