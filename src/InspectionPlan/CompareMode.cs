namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    /// <summary>
    ///     Specifies how to compare <see cref="IInspectionPlanEntity" />s.
    /// </summary>
    public enum CompareMode
    {
        /// <summary>
        ///     Sort characteristics in-place.
        /// </summary>
        Logical,

        /// <summary>
        ///     Sort characteristics by their GroupID so that characteristics with the same GroupID occur at the same place.
        /// </summary>
        GroupedLogical,

        /// <summary>
        ///     Sorts primarily by the characteristic number.
        /// </summary>
        CharacteristicNumber,
    }
}
