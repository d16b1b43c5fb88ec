// Stand-in for the CAD host's DentalData.Config: the shared settings slot typed as the CAD settings.
using DentalConfig;

namespace DentalData
{
    public class Config : ConfigBase
    {
        public new static ApplicationSettingsProviderCAD ApplicationSettings
        {
            get { return _ApplicationSettingsProviderBase as ApplicationSettingsProviderCAD; }
            set { _ApplicationSettingsProviderBase = value; }
        }
    }
}
