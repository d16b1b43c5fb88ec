// Stand-in for the CAD host's DentalData.Config.ColorParams: the render material of each named object kind and the configured colours by key.
using DentalBaseDotNet;
using DentalConfig;

namespace DentalData.Config
{
    public static class ColorParams
    {
        // The recoloured menu icon colour is worked out by the host's icon library, absent here: none.
        public static System.Drawing.Color? GetIconColor(string iconName, uint frameColorCount, double targetContrast, System.Drawing.Color backgroundDrawingColor) => null;

        public static System.Drawing.Color GetColor(string key)
        {
            var c = ConfigBase.ColorParams.ConfiguredColors.GetValueOrDefault(key);
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        // The configured colour of the key, else the given default.
        public static System.Drawing.Color GetColor(string key, System.Drawing.Color defaultColor) => ColorAvailable(key) ? GetColor(key) : defaultColor;

        // The host prefers the colour of the XAML theme resource; there are no theme resources here, so the configured one.
        public static System.Drawing.Color GetColorFromXamlOrConfig(string xamlKey, string configKey) => GetColor(configKey);

        // A stable hash of the text (the same on every run), to pick one of several colours for it.
        public static ulong GetStringHashForColorIndices(string text)
        {
            ulong hash = 17;
            foreach (char c in text ?? "")
                hash = unchecked(hash * 31 + c);
            return hash;
        }

        public static ColorDefinition GetColorDefinition(string key) => new ColorDefinition { TypeColor = GetColor(key) };

        public static System.Windows.Media.Color GetWindowsMediaColor(string key) => ConfigBase.ColorParams.ConfiguredColors.GetValueOrDefault(key);

        public static bool ColorAvailable(string key) => ConfigBase.ColorParams.ConfiguredColors.ContainsKey(key);

        public static System.Windows.Media.Color GetColorWPF(string key) => ConfigBase.ColorParams.ConfiguredColors.GetValueOrDefault(key);

        public static Dictionary<string, RenderMaterial> Materials { get; } = new Dictionary<string, RenderMaterial>();

        public static RenderMaterial GetRenderMaterial(string name)
        {
            if (!Materials.TryGetValue(name, out var material))
                Materials[name] = material = new RenderMaterial();
            return material;
        }

        public static RenderMaterial GetRenderMaterial(ToothPartType type) => GetRenderMaterial(type.ToString());

        public static RenderMaterial GetFreeformRenderMaterial(ToothPartType type) => GetRenderMaterial("Freeform." + type);

        // A configured colour replaces the given one; otherwise it stays as it was.
        public static bool TryGetColor(string key, ref System.Windows.Media.Color color)
        {
            if (!ConfigBase.ColorParams.ConfiguredColors.TryGetValue(key, out var configured))
                return false;
            color = configured;
            return true;
        }

        public static bool TryGetColor(string key, ref System.Drawing.Color color)
        {
            if (!ConfigBase.ColorParams.ConfiguredColors.TryGetValue(key, out var configured))
                return false;
            color = System.Drawing.Color.FromArgb(configured.A, configured.R, configured.G, configured.B);
            return true;
        }

        // A brush of the application's XAML resources under the key, else one of the configured colour; false when neither has it.
        public static bool TryGetBrushFromXamlOrConfig(string key, out System.Windows.Media.Brush brush)
        {
            brush = System.Windows.Application.Current?.TryFindResource(key) as System.Windows.Media.Brush;
            if (brush == null && ConfigBase.ColorParams.ConfiguredColors.TryGetValue(key, out var configured))
                brush = new System.Windows.Media.SolidColorBrush(configured);
            return brush != null;
        }
    }
}
