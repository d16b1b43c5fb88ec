// Stand-in for the CAD host's static configuration root (DentalConfig.ConfigBase).
namespace DentalConfig
{
    public class ConfigBase
    {
        public static ApplicationSettingsProviderBase _ApplicationSettingsProviderBase;

        public static ApplicationSettingsProviderBase ApplicationSettings => _ApplicationSettingsProviderBase;

        public static ITranslationProvider Translation { get; set; } = new I18nProvider();
    }
}
