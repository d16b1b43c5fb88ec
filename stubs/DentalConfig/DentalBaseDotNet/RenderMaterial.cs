// Stand-in for the CAD host's DentalBaseDotNet.RenderMaterial: the colours an object is drawn with.
using Color = System.Drawing.Color;

namespace DentalBaseDotNet
{
    public class RenderMaterial
    {
        public Color ColorDiffuse { get; set; }
        // How the back side's colour is scaled; negative: the renderer's default.
        public double BackSideColorScaling { get; set; }
        public Color ColorAmbient { get; set; }
        public Color ColorEmissive { get; set; }
        public Color ColorSpecular { get; set; }
        public double ColorShininess { get; set; }
    }
}
