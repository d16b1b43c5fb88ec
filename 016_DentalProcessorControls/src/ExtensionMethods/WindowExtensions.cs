using System.Windows;

namespace DentalProcessorControls.ExtensionMethods
{
    /// <summary>
    /// Window bounds in the window's own units (device-independent pixels), as Left/Top give them.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// The window's outer bounds; empty for no window.
        /// </summary>
        public static Rect GetWindowRect(Window window)
        {
            if (window == null)
            {
                return Rect.Empty;
            }
            return new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }

        /// <summary>
        /// The bounds of the window's content area (inside frame and title bar); the outer bounds
        /// when the content is no element.
        /// </summary>
        public static Rect GetInnerRect(Window window)
        {
            if (!(window?.Content is FrameworkElement content))
            {
                return GetWindowRect(window);
            }
            Point offset = content.TranslatePoint(new Point(0, 0), window);
            return new Rect(window.Left + offset.X, window.Top + offset.Y, content.ActualWidth, content.ActualHeight);
        }
    }
}
