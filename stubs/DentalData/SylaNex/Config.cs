// Stand-in for the host's SylaNex.Config: the shared settings slot typed as the application settings.
using DentalConfig;

namespace SylaNex
{
    public class Config : ConfigBase
    {
        public new static ApplicationSettingsDB ApplicationSettings
        {
            get { return _ApplicationSettingsProviderBase as ApplicationSettingsDB; }
            set { _ApplicationSettingsProviderBase = value; }
        }
    }
}
