// Stand-in for the CAD host's skin and translation pass over a visual tree (DentalConfig.VisualTreeConfigurator); without the host's skins there is nothing to apply.
using System.Windows;

namespace DentalConfig
{
    public static class VisualTreeConfigurator
    {
        public static void Walk(DependencyObject root)
        {
        }

        // Lets the dispatcher handle the pending layout and render work.
        public static void DoWPFRedrawEvents()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
        }
    }
}
