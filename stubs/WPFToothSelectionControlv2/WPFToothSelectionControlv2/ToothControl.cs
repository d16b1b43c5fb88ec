// Stand-in for the CAD host's WPFToothSelectionControlv2.ToothControl, one tooth of the selection chart.
using System.Windows.Media;

namespace WPFToothSelectionControlv2
{
    public class ToothControl
    {
        public string TooltipText { get; set; }

        public Color HighlightColor { get; set; }

        public Color SelectedColor { get; set; }

        // The legend entry whose colour the tooth shows; empty for none.
        public string ColorKey { get; set; }

        public bool IsSelected { get; set; }

        public double Opacity { get; set; } = 1;

        public bool ConnectorEnabled { get; set; }

        public bool ConnectorSelected { get; set; }

        public Color ConnectorSelectedColor { get; set; }

        public Color ConnectorNotSelectedColor { get; set; }

        public System.Windows.Visibility Visibility { get; set; }

        public bool IsEnabled { get; set; } = true;

        // The tooth number the chart entry stands for.
        public string ToothId { get; set; }

        public bool Clicked { get; set; }

        public bool ConnectorLocked { get; set; }

        public void ClearConnectorLock()
        {
            ConnectorLocked = false;
        }
        // The legend entry the tooth is shown under.
    }
}
