using DentalConfig;
using SylaNex.Import.Common;

namespace SylaNex.DSCore.FormatConversion
{
    public class DSCoreImportSettings : IImportSettings
    {
        public static string ImportId => "06";

        public static bool ForceUseDefaultMaterialFilter => Config.ApplicationSettings.ScanImport06ForceUseDefaultMaterialFilter;

        /// <summary>
        /// Instance setting, unlike the static import id and flags.
        /// </summary>
        public bool RunAutomaticImportInBackground { get; set; }

        // flags to allow derived classes and outside sources to influence what should be imported
        public static bool IsAbutmentMaterialImport => false;
    }
}
