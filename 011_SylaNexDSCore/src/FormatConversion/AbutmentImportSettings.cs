/*
 * Settings for abutment imports: a fixed id, the configured default-material-filter flag, and an
 * abutment-material flag that is always true.
 */
using DentalConfig;
using SylaNex.Import.Common;

namespace SylaNex.DSCore.FormatConversion;

public class AbutmentImportSettings : IImportSettings
{
    public static string ImportId => "06-Abutments";

    public static bool ForceUseDefaultMaterialFilter => Config.ApplicationSettings.ScanImport06ForceUseDefaultMaterialFilter;

    public static bool IsAbutmentMaterialImport => true;
}
