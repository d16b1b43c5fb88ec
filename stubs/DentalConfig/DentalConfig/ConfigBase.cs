// Stand-in for the CAD host's DentalConfig.ConfigBase: the one shared slot of the running program's settings provider.
namespace DentalConfig
{
    public class ConfigBase
    {
        public static ApplicationSettingsProviderBase _ApplicationSettingsProviderBase;

        public static ApplicationSettingsProviderBase ApplicationSettings
        {
            get { return _ApplicationSettingsProviderBase; }
            set { _ApplicationSettingsProviderBase = value; }
        }
    }
}
