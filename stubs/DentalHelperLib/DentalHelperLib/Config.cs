// Stand-in for the CAD host's DentalHelperLib.Config: the CAD program's settings and colours.
using DentalConfig;
using DentalData;

namespace DentalHelperLib;

public class Config : ConfigBase
{
    public static ApplicationSettingsProviderCAD ApplicationSettings => DentalData.Config.ApplicationSettings.Provider;
}
