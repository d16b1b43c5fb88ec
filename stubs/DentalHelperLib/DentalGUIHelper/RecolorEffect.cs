// Stand-in for the CAD host's DentalGUIHelper.RecolorEffect: a shader effect that recolours an icon; it holds its colour, the pixel shader is the host's.
using System.Windows.Media.Effects;

namespace DentalGUIHelper
{
    public class RecolorEffect : ShaderEffect
    {
        public System.Windows.Media.Color Foreground { get; set; }
    }
}
