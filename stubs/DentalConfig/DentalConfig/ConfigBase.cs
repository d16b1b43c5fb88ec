// Stand-in for the CAD host's static configuration root (DentalConfig.ConfigBase).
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

        public static ITranslationProvider Translation { get; set; } = new I18nProvider();

        public static IIconProvider Icon { get; set; } = new IconProvider();
    }
}
