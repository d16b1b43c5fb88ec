// Stand-in for the CAD host's tooth selection control (WPFToothSelectionControlv2.ToothSelectionControl).
using System.Windows.Controls;

namespace WPFToothSelectionControlv2
{
    public class ToothSelectionControl : UserControl
    {
        public static Dongle GetDongle() => new Dongle();
    }
}
