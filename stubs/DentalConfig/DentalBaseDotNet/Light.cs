// Stand-in for the CAD host's DentalBaseDotNet.Light: one lamp of a viewer (its material colours, direction and switch); lighting is the host's renderer.
using Color = System.Drawing.Color;

namespace DentalBaseDotNet
{
    public class Light
    {
        public bool Enabled { get; set; }

        public LightMaterial Material { get; set; }

        public Vec3 Direction { get; set; }

        // A grey of the given brightness, 0 black to 1 white (clamped).
        public static Color LightColorFromDouble(double value)
        {
            int level = (int)Math.Round(Math.Clamp(value, 0, 1) * 255);
            return Color.FromArgb(level, level, level);
        }
    }
}
