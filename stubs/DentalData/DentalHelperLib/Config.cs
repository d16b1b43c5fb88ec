// Stand-in for the CAD host's DentalHelperLib.Config: the CAD program's settings (kept in the DentalData stand-in, below
// part 024 which reads it).
using DentalConfig;
using DentalData;

namespace DentalHelperLib;

public class Config : ConfigBase
{
    public static new ApplicationSettingsProviderCAD ApplicationSettings => DentalData.Config.ApplicationSettings.Provider;
}
