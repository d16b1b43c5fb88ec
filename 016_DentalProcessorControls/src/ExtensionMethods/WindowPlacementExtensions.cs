using System.Windows;
using System.Windows.Media;

namespace DentalProcessorControls.ExtensionMethods
{
    /// <summary>
    /// Window bounds in raw screen pixels (as PointToScreen gives them), converted with the
    /// window's device transform.
    /// </summary>
    public static class WindowPlacementExtensions
    {
        /// <summary>
        /// The window's bounds in screen pixels; false while the window has no presentation source.
        /// </summary>
        public static bool ActualLeftTopBottomRightRaw(this Window window, out Rect rect)
        {
            rect = Rect.Empty;
            var source = PresentationSource.FromVisual(window);
            if (source?.CompositionTarget == null || double.IsNaN(window.Left) || double.IsNaN(window.Top))
            {
                return false;
            }

            var toDevice = source.CompositionTarget.TransformToDevice;
            rect = new Rect(toDevice.Transform(new Point(window.Left, window.Top)),
                            toDevice.Transform(new Point(window.Left + window.ActualWidth, window.Top + window.ActualHeight)));
            return true;
        }

        /// <summary>
        /// Places the window on the given screen pixel bounds, converted with the device transform of
        /// <paramref name="window"/> (the window the pixels were measured in), or of the window itself.
        /// </summary>
        public static void SetActualLeftTopRightBottom(this Window target, double left, double top, double right, double bottom, Window window = null)
        {
            var source = PresentationSource.FromVisual(window ?? target);
            Matrix fromDevice = source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            var topLeft = fromDevice.Transform(new Point(left, top));
            var bottomRight = fromDevice.Transform(new Point(right, bottom));

            target.Left = topLeft.X;
            target.Top = topLeft.Y;
            target.Width = Math.Max(0, bottomRight.X - topLeft.X);
            target.Height = Math.Max(0, bottomRight.Y - topLeft.Y);
        }
    }
}
