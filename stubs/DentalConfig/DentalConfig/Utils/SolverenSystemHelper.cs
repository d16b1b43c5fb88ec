// Stand-in for the CAD host's DentalConfig.Utils.SolverenSystemHelper: system display settings.
using System.Windows;
using System.Windows.Media;

namespace DentalConfig.Utils
{
    public static class SolverenSystemHelper
    {
        public static void GetDPISettingsForFrameworkElement(out double dpiX, out double dpiY, FrameworkElement element)
        {
            var dpi = element != null ? VisualTreeHelper.GetDpi(element) : new DpiScale(1, 1);
            dpiX = dpi.PixelsPerInchX;
            dpiY = dpi.PixelsPerInchY;
        }

        // Whether the window fits the height of the work area of the screen it is on.
        public static bool IsScreenHeightSufficient(Window window)
        {
            return window == null || window.ActualHeight <= SystemParameters.WorkArea.Height;
        }
    }
}
