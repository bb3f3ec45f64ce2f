using System;


namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
  /// <summary>
  /// Describes all changes made since the last insert or update operation.
  /// </summary>
  public class VersionChanges
  {
    #region properties

    /// <summary>
    /// If this instance has a comment.
    /// </summary>
    public bool HasComment { get; private set; }

    /// <summary>
    /// If this instance has a timestamp.
    /// </summary>
    public bool HasTimestamp { get; private set; }

    /// <summary>
    /// Defines the comment for the change.
    /// </summary>
    public string Comment
    {
      get { return _Comment; }
      set
      {
        _Comment = value;
        // HasComment becomes true on any assignment, null included, and never returns to false.
        HasComment = true;
      }
    }

    /// <summary>
    /// Defines the timestamp of the change.
    /// </summary>
    public DateTime Timestamp
    {
      get { return _Timestamp; }
      set
      {
        _Timestamp = value;
        // HasTimestamp becomes true on any assignment. Until then Timestamp reads as
        // DateTime.MinValue.
        HasTimestamp = true;
      }
    }

    #endregion properties

    #region private

    private string _Comment;
    private DateTime _Timestamp;

    #endregion private
  }
}
