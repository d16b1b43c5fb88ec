// Stand-in for the CAD host's colour helpers (DentalConfig.Utils.ColorUtil).
using Color = System.Windows.Media.Color;

namespace DentalConfig.Utils
{
    public static class ColorUtil
    {
        // Perceived brightness (ITU-R BT.601 weights) above half scale.
        public static bool IsHighLuminanceColor(Color c) => 0.299 * c.R + 0.587 * c.G + 0.114 * c.B > 127.5;

        public static Color ToWPFColor(this System.Drawing.Color c) => Color.FromArgb(c.A, c.R, c.G, c.B);

        public static System.Drawing.Color ToWinformsColor(this Color c) => System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        // Moves a colour towards another by the factor (0 keeps a, 1 gives b), channel by channel.
        public static System.Drawing.Color Mix(System.Drawing.Color a, System.Drawing.Color b, double factor)
        {
            int Channel(byte x, byte y) => (int)Math.Round(x + (y - x) * factor);
            return System.Drawing.Color.FromArgb(Channel(a.A, b.A), Channel(a.R, b.R), Channel(a.G, b.G), Channel(a.B, b.B));
        }

        // The host shifts the colour until it stands out against the background by the contrast value; the colour
        // is kept here.
        public static System.Drawing.Color CalculateContrastingColor(System.Drawing.Color color, System.Drawing.Color background, double contrast) => color;


        public static System.Windows.Media.SolidColorBrush ToBrush(this System.Drawing.Color c) => new(c.ToWPFColor());

        public static Color AdjustSaturation(this Color c, float factor) => c.WithHsv((h, s, v) => (h, s * factor, v));

        public static Color ClampSaturation(this Color c, float min, float max) => c.WithHsv((h, s, v) => (h, Math.Clamp(s, min, max), v));

        // Brightness scaled by the multiplier and raised to at least the threshold (0..1).
        public static Color GroupSelectorAdjustContrast(this Color c, float multiplier, float threshold) => c.WithHsv((h, s, v) => (h, s, Math.Max(v * multiplier, threshold)));

        private static Color WithHsv(this Color c, Func<double, double, double, (double h, double s, double v)> change)
        {
            double r = c.R / 255d, g = c.G / 255d, b = c.B / 255d;
            double max = Math.Max(r, Math.Max(g, b)), delta = max - Math.Min(r, Math.Min(g, b));
            double hue = delta == 0 ? 0 : max == r ? (g - b) / delta : max == g ? 2 + (b - r) / delta : 4 + (r - g) / delta;
            var (h, s, v) = change((hue * 60 + 360) % 360, max == 0 ? 0 : delta / max, max);
            s = Math.Clamp(s, 0, 1);
            v = Math.Clamp(v, 0, 1);
            double Channel(double n)
            {
                double k = (n + h / 60) % 6;
                return Math.Round(255 * (v - v * s * Math.Clamp(Math.Min(k, 4 - k), 0, 1)));
            }
            return Color.FromArgb(c.A, (byte)Channel(5), (byte)Channel(3), (byte)Channel(1));
        }
    }
}
