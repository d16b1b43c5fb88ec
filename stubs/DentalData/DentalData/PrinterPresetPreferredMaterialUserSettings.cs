// Stand-in for the CAD host's DentalData.PrinterPresetPreferredMaterialUserSettings: the user's preferred material per printer preset (no member is used here).
namespace DentalData
{
    public class PrinterPresetPreferredMaterialUserSettings
    {
    }
}
