using System;


namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
  /// <summary>
  /// Collection of changes made since last update or insert operation
  /// </summary>
  public class VersionInfo
  {
    #region c'tor

    /// <summary>
    /// Creates the data sent to the DataService in order to create or update a new inspection plan entity.
    /// </summary>
    /// <param name="comment">An optional comment for the change.</param>
    /// <param name="timestamp">An optional timestamp for the change.</param>
    public VersionInfo(string comment = "", DateTime? timestamp = null)
    {
      // The default comment is an empty string, not null.
      Comment = comment;
      // Null means no timestamp was given for the change.
      Timestamp = timestamp;
    }

    #endregion c'tor

    #region properties

    /// <summary>
    /// The optional comment for the change.
    /// </summary>
    public string Comment { get; set; }

    /// <summary>
    /// The optional timestamp of the change.
    /// </summary>
    public DateTime? Timestamp { get; set; }

    #endregion properties
  }
}
