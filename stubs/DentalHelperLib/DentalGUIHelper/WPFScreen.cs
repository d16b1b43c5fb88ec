// Stand-in for the CAD host's DentalGUIHelper.WPFScreen: the screen a window is on, in WPF units.
using System.Windows;
using System.Windows.Interop;
using FormsScreen = System.Windows.Forms.Screen;

namespace DentalGUIHelper
{
    public class WPFScreen
    {
        private readonly FormsScreen _screen;

        private WPFScreen(FormsScreen screen, double dpiScaleFactor = 1)
        {
            _screen = screen;
            DpiScaleFactor = dpiScaleFactor;
        }

        public static WPFScreen Primary => new WPFScreen(FormsScreen.PrimaryScreen);

        public static WPFScreen GetScreenFrom(Window window)
        {
            return new WPFScreen(FormsScreen.FromHandle(new WindowInteropHelper(window).Handle),
                System.Windows.Media.VisualTreeHelper.GetDpi(window).DpiScaleX);
        }

        // Device pixels per WPF unit of the window it was taken from (1 at 96 dpi).
        public double DpiScaleFactor { get; }

        public Rect WorkingArea
        {
            get
            {
                var area = _screen.WorkingArea;
                return new Rect(area.X, area.Y, area.Width, area.Height);
            }
        }

        public override bool Equals(object obj) => obj is WPFScreen other && Equals(_screen, other._screen);

        public override int GetHashCode() => _screen.GetHashCode();
    }
}
