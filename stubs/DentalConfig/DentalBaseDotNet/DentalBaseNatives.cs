// Stand-in for the CAD host's DentalBaseDotNet.DentalBaseNatives: the false color scale (blue at the minimum, red at the maximum).
using System.Drawing;

namespace DentalBaseDotNet
{
    public static class DentalBaseNatives
    {
        public static Color FalseColor(double value, double min, double max)
        {
            double t = max > min ? Math.Clamp((value - min) / (max - min), 0, 1) : 0;
            return Color.FromArgb((int)(255 * t), 0, (int)(255 * (1 - t)));
        }
        // The native clock in milliseconds.
        public static long GetCurrentTimeValue() => Environment.TickCount64;
    }
}
