// Stand-in for the CAD host's DentalHelperLib.BasicsHelper: basic conversions (colours as vectors).
using DentalBaseDotNet;

namespace DentalHelperLib;

public static class BasicsHelper
{
    public static class Color
    {
        // The channels as 0..1 (x red, y green, z blue, w alpha).
        public static Vec4 ColorToVec4(System.Drawing.Color color) => new(color.R / 255.0, color.G / 255.0, color.B / 255.0, color.A / 255.0);

        // Channels above 1 are clamped.
        public static System.Drawing.Color VecToColor(Vec4 v)
        {
            int Channel(double c) => (int)Math.Round(Math.Clamp(c, 0, 1) * 255);
            return System.Drawing.Color.FromArgb(Channel(v.w), Channel(v.x), Channel(v.y), Channel(v.z));
        }
    }
}
