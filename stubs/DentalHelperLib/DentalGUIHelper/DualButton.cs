// Stand-in for the CAD host's DentalGUIHelper.DualButton: a button with a main (left) part and a side (right) part.
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class DualButton : System.Windows.Controls.UserControl
    {
        public event RoutedEventHandler LeftClick, RightClick;

        public DualButton()
        {
            var left = new System.Windows.Controls.Button();
            var right = new System.Windows.Controls.Button { Content = "▾" };
            left.Click += (s, e) => LeftClick?.Invoke(this, e);
            right.Click += (s, e) => RightClick?.Invoke(this, e);
            Content = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Children = { left, right } };
        }
    }
}
