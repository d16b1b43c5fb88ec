// Stand-in for the CAD host's DentalGUIHelper.IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide: a toggle button whose four quarters check it separately.
using System.Windows;

namespace DentalGUIHelper
{
    public class IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide : IconAndTextToggleButton
    {
        public event RoutedEventHandler CheckedTopLeft;
        public event RoutedEventHandler CheckedBottomLeft;
        public event RoutedEventHandler CheckedTopRight;
        public event RoutedEventHandler CheckedBottomRight;
        public event System.Windows.Input.MouseEventHandler MouseEnterTopLeft;
        public event System.Windows.Input.MouseEventHandler MouseEnterBottomLeft;
        public event System.Windows.Input.MouseEventHandler MouseEnterTopRight;
        public event System.Windows.Input.MouseEventHandler MouseEnterBottomRight;
    }
}
