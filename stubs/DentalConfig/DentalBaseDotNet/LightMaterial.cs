// Stand-in for the CAD host's lamp colours of a DentalBaseDotNet.Light.
using Color = System.Drawing.Color;

namespace DentalBaseDotNet
{
    public struct LightMaterial
    {
        public Color ColorAmbient { get; set; }

        public Color ColorDiffuse { get; set; }

        public Color ColorSpecular { get; set; }

        public double ColorShininess { get; set; }
    }
}
