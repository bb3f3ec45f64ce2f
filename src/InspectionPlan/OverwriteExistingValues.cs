namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region using

	using System.ComponentModel;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;

	#endregion

	/// <summary>
	/// How should existing attribute values be handled upon merge.
	/// </summary>
	[TypeConverter( typeof ( LocalizableEnumConverter ) )]
	public enum OverwriteExistingValues
	{
		/// <summary>
		/// Always overwrite existing values.
		/// </summary>
		Always,

		/// <summary>
		/// Overwrite existing values only if the imported values are newer than the stored ones.
		/// </summary>
		IfOlder,

		/// <summary>
		/// Never overwrite existing values.
		/// </summary>
		Never
	}
}
