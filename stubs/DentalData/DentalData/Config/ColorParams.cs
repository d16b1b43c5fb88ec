// Stand-in for the CAD host's DentalData.Config.ColorParams: the configured colours by key, as System.Drawing colours.
using DentalConfig;

namespace DentalData.Config
{
    public static class ColorParams
    {
        public static System.Drawing.Color GetColor(string key)
        {
            var c = ConfigBase.ColorParams.ConfiguredColors.GetValueOrDefault(key);
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}
