// Stand-in for the CAD host's DentalGUIHelper.IconAndTextToggleButtonWithLogicalLeftRightSide: a toggle button whose left and right halves check it separately.
using System.Windows;

namespace DentalGUIHelper
{
    public class IconAndTextToggleButtonWithLogicalLeftRightSide : IconAndTextToggleButton
    {
        public event RoutedEventHandler CheckedLeft;
        public event RoutedEventHandler CheckedRight;
        public event System.Windows.Input.MouseEventHandler MouseEnterLeft;
        public event System.Windows.Input.MouseEventHandler MouseEnterRight;
    }
}
