// Stand-in for the CAD host's skin and translation pass over a visual tree (DentalConfig.VisualTreeConfigurator); without the host's skins there is nothing to apply.
using System.Windows;

namespace DentalConfig
{
    public static class VisualTreeConfigurator
    {
        // Sets the image to the host's icon of that key; the host's icons are absent, so the image stays as it is.
        public static void CreateAndConfigureImageSource(System.Windows.Controls.Image image, string iconKey)
        {
        }

        public static void Walk(DependencyObject root)
        {
        }

        // The nearest parent (at most maxLevels up) whose type is one of the given types, or null.
        public static DependencyObject GetParentOfType(DependencyObject child, List<Type> types, int maxLevels)
        {
            var current = child;
            for (int level = 0; level < maxLevels && current != null; level++)
            {
                current = System.Windows.Media.VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
                if (current != null && types.Any(t => t.IsInstanceOfType(current)))
                    return current;
            }
            return null;
        }

        // Without the host's skins no hover or pressed images are swapped in.
        public static void AttachMouseEffects(FrameworkElement eventSource, FrameworkElement target, System.Windows.Media.ImageSource normal,
            System.Windows.Media.ImageSource disabled, System.Windows.Media.ImageSource hover, System.Windows.Media.ImageSource pressed)
        {
        }

        // Lets the dispatcher handle the pending layout and render work.
        public static void DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority priority, bool onlyIfOnDispatcherThread)
        {
            if (onlyIfOnDispatcherThread && System.Windows.Application.Current?.Dispatcher.CheckAccess() == false)
                return;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(priority, new Action(() => { }));
        }

        public static void DoWPFRedrawEvents()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
        }
    }
}
