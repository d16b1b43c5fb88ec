// Stand-in for the CAD host's DentalHelperLib.AsyncAwaitHelperControl: the busy display with a cancel button shown while a processor runs.
using System.Windows;
using System.Windows.Controls;

namespace DentalHelperLib
{
    public class AsyncAwaitHelperControl : System.Windows.Controls.UserControl
    {
        public AsyncAwaitHelperControl()
        {
            var cancel = new System.Windows.Controls.Button { Content = "Cancel" };
            cancel.Click += (s, e) => Canceled?.Invoke(this, e);
            Content = cancel;
        }

        public event RoutedEventHandler Canceled;

        // Whether the control offers its cancel button.
        public bool CanBeCanceled { get; set; }
        public System.Windows.Controls.ProgressBar ProgressBar { get; } = new System.Windows.Controls.ProgressBar();
    }
}
