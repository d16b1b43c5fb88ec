// Stand-in for the host's SylaNex.Config: the shared settings slot typed as the lab program's settings.
using DentalConfig;

namespace SylaNex
{
    public class Config : ConfigBase
    {
        public new static ApplicationSettingsProviderSylaNex ApplicationSettings
        {
            get { return _ApplicationSettingsProviderBase as ApplicationSettingsProviderSylaNex; }
            set { _ApplicationSettingsProviderBase = value; }
        }
    }
}
