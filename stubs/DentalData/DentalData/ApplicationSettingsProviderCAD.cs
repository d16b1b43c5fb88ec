// Stand-in for the CAD host's application settings of the CAD programs (DentalData.ApplicationSettingsProviderCAD).
namespace DentalData
{
    public class ApplicationSettingsProviderCAD
    {
    }
}
