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

        public static readonly DependencyProperty UpdateBindableScreenSizeProperty =
            DependencyProperty.RegisterAttached("UpdateBindableScreenSize", typeof(bool), typeof(ControlService), new PropertyMetadata(false));

        public static void SetUpdateBindableScreenSize(DependencyObject element, bool value) => element.SetValue(UpdateBindableScreenSizeProperty, value);

        public static readonly DependencyProperty ScreenHeightDpiScaledProperty =
            DependencyProperty.RegisterAttached("ScreenHeightDpiScaled", typeof(double), typeof(ControlService), new PropertyMetadata(SystemParameters.PrimaryScreenHeight));
    }
}
