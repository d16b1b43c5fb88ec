// Stand-in for the CAD host's DentalConfig.ColorProvider: conversions of configured colours.
namespace DentalConfig
{
    public static class ColorProvider
    {
        public static System.Windows.Media.Color GetWindowsMediaColor(System.Drawing.Color color)
            => System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

        public static System.Drawing.Color GetColorSystemDrawing(System.Windows.Media.Color color)
            => System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
