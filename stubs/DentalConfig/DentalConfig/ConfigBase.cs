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

        private static IIconProvider _icon;

        // Made on first use, so code that never asks for an icon runs without WPF.
        public static IIconProvider Icon
        {
            get { return _icon ??= new IconProvider(); }
            set { _icon = value; }
        }
    }
}
