// Stand-in for the CAD host's DentalGUIHelper.ControlService: the last mouse-down position kept per element.
using System.Windows;
using Point = System.Windows.Point;

namespace DentalGUIHelper
{
    public static class ControlService
    {
        public static readonly DependencyProperty LastMouseDownPositionProperty =
            DependencyProperty.RegisterAttached("LastMouseDownPosition", typeof(Point), typeof(ControlService), new PropertyMetadata(default(Point)));

        public static void SetLastMouseDownPosition(DependencyObject element, Point value) => element.SetValue(LastMouseDownPositionProperty, value);

        public static Point GetLastMouseDownPosition(DependencyObject element) => (Point)element.GetValue(LastMouseDownPositionProperty);
    }
}
