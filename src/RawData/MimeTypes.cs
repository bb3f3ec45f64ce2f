/*
 * Collects the MIME type strings used to tag attached raw data, together with the file extensions
 * for the mesh model, formplot, properties and volume types. All members are const, so their
 * values are copied into calling code at compile time.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
    #region using

    #endregion

    /// <summary>
    ///     List of mime type for the different types of attached (raw) data.
    /// </summary>
    public static class MimeTypes
    {
        public const string Zip = "application/x-zip-compressed";

        public const string OutlierData = "application/x-zenlelio-piweb-outlier";

        /// <summary>
        /// CalypsoFormplotData and Formplot hold the same string, so these two cannot be told apart
        /// by MIME type alone.
        /// </summary>
        public const string CalypsoFormplotData = "application/x-zenlelio-piweb-formplot";

        public const string UploadLog = "application/x-zenlelio-piweb-uploadlog";

        public const string MeshModel = "application/x-zenlelio-piweb-meshmodel";

        public const string MeshModelFileExtension = ".meshModel";

        public const string Formplot = "application/x-zenlelio-piweb-formplot";

        public const string FormplotFileExtension = ".pltx";

        public const string Properties = "application/x-zenlelio-piweb-properties";

        public const string PropertiesFileExtension = ".prpx";

        public const string Volume = "application/x-zenlelio-piweb-volume";

        public const string VolumeFileExtension = ".volx";
    }
}
