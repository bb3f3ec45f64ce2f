namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
    #region using

    #endregion

    /// <summary>
    /// Indicates whether a <see cref="RawData"/> instance should result in a write or delete operation on the server.
    /// </summary>
    [System.Flags]
    public enum RawDataChangeType
    {
        /// <summary>
        /// <see cref="RawData"/> has not changed yet. Waiting for next command.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// <see cref="RawData"/> should be written to the server.
        /// </summary>
        Write = 0x00000001,

        /// <summary>
        /// <see cref="RawData"/> should be deleted from the server.
        /// </summary>
        Delete = 0x00000002
    }
}
