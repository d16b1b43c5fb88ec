// Stand-in for the CAD host's static configuration root (DentalConfig.ConfigBase).
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;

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

        // Makes path relative to relativeTo when it lies below it; true when it was changed.
        public static bool MakePathRelativeTo(ref string path, string relativeTo)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(relativeTo))
                return false;
            string rel = System.IO.Path.GetRelativePath(relativeTo, path);
            if (rel.StartsWith("..") || System.IO.Path.IsPathRooted(rel))
                return false;
            path = rel;
            return true;
        }

        public static System.Xml.Serialization.XmlSerializer GetXmlSerializer(Type type) => new System.Xml.Serialization.XmlSerializer(type);

        private static IIconProvider _icon;

        // Made on first use, so that code which shows no icon runs without WPF.
        public static IIconProvider Icon
        {
            get { return _icon ??= new IconProvider(); }
            set { _icon = value; }
        }

        public static bool Is64Bit => Environment.Is64BitProcess;

        public static bool HasHardShutdownStarted { get; set; }

        public static class ColorParams
        {
            public static Dictionary<string, Color> ConfiguredColors { get; } = new Dictionary<string, Color>();

            public static bool ColorAvailable(string configKey) => ConfiguredColors.ContainsKey(configKey);

            public static System.Drawing.Color GetColor(string configKey)
            {
                var c = ConfiguredColors.GetValueOrDefault(configKey);
                return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
            }

            // The XAML resource wins when the running application holds one under xamlKey.
            public static Color GetColorWPFFromXamlOrConfig(string configKey, string xamlKey = null)
            {
                if (xamlKey != null && Application.Current?.TryFindResource(xamlKey) is Color xamlColor)
                    return xamlColor;
                return ConfiguredColors.GetValueOrDefault(configKey);
            }

            public static Color GetColorWPF(string configKey)
            {
                return ConfiguredColors.GetValueOrDefault(configKey);
            }

            public static Color GetWindowsMediaColor(string configKey) => ConfiguredColors.GetValueOrDefault(configKey);

            // The brush of the XAML resource, else of the configured colour; false when neither is there.
            public static bool TryGetBrushFromXamlOrConfig(string key, out System.Windows.Media.Brush brush)
            {
                brush = Application.Current?.TryFindResource(key) as System.Windows.Media.Brush;
                if (brush == null && ConfiguredColors.TryGetValue(key, out Color color))
                    brush = new System.Windows.Media.SolidColorBrush(color);
                return brush != null;
            }
        }

        // The host's log.
        public static log4net.ILog Log => log4net.LogManager.GetLogger(typeof(ConfigBase));
    }
}
