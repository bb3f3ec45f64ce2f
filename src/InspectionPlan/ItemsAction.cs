namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region using

	using System.ComponentModel;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;

	#endregion

	/// <summary>
	/// Specifies the action which should be performed upon recognizing an item rule mismatch.
	/// </summary>
	[TypeConverter( typeof ( LocalizableEnumConverter ) )]
	public enum ItemsAction
	{
		/// <summary>
		/// Nothing should be done.
		/// </summary>
		None,

		/// <summary>
		/// Indicates that an information should be displayed.
		/// </summary>
		Info,

		/// <summary>
		/// Indicates that a warning should be displayed.
		/// </summary>
		Warning,

		/// <summary>
		/// Indicates that an error should be displayed.
		/// </summary>
		Error
	}
}
