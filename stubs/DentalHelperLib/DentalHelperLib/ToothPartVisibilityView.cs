// Stand-in for the CAD host's DentalHelperLib.ToothPartVisibilityView, one entry of the group selector's visibility tree.
using Color = System.Windows.Media.Color;

namespace DentalHelperLib
{
    public class ToothPartVisibilityView
    {
        public Color? BackgroundBrushColor { get; set; }
    }
}
