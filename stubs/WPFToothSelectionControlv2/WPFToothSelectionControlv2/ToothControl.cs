// Stand-in for the CAD host's WPFToothSelectionControlv2.ToothControl, one tooth of the selection chart.
using System.Windows.Media;

namespace WPFToothSelectionControlv2
{
    public class ToothControl
    {
        public string TooltipText { get; set; }

        public Color HighlightColor { get; set; }
    }
}
