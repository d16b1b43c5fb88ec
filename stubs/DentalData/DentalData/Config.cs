// Stand-in for the CAD host's DentalData.Config: the configuration root of the CAD programs with their application settings.
using DentalConfig;

namespace DentalData
{
    public class Config : ConfigBase
    {
        public static ApplicationSettingsProviderCAD ApplicationSettings { get; set; }
    }
}
