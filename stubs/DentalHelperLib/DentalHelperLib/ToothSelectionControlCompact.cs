// Stand-in for the CAD host's DentalHelperLib.ToothSelectionControlCompact: the compact tooth chart, with tooth colours
// and labels. The chart's drawing is the host's; the stand-in keeps what is set.
using System.Windows;
using Brush = System.Windows.Media.Brush;

namespace DentalHelperLib
{
    public class ToothSelectionControlCompact : System.Windows.Controls.UserControl
    {
        public Brush ButtonMouseOver { get; set; }

        public Visibility TeethImageVisibility { get; set; }

        public Visibility JawSelectionButtonsVisibility { get; set; }

        public bool IsSingleSelectionMode { get; set; }

        public Brush AllTeethRecolorBrush { get; private set; }

        public Dictionary<int, Brush> ToothRecolorBrushes { get; } = new();

        public Dictionary<int, string> ToothLabels { get; } = new();

        public void SetAllTeethRecolorBrush(Brush brush) => AllTeethRecolorBrush = brush;

        public void SetToothRecolorBrush(int toothNumber, Brush brush) => ToothRecolorBrushes[toothNumber] = brush;

        public void ClearToothRecolorBrush(int toothNumber) => ToothRecolorBrushes.Remove(toothNumber);

        public void SetToothLabelContent(int toothNumber, string content) => ToothLabels[toothNumber] = content;
    }
}
