// Stand-in for the CAD host's UI dispatcher helper (DentalConfig.Utils.Threading.Tasks.DispatcherHelper): false when there is no UI dispatcher to post to.
using System.Windows;
using System.Windows.Threading;

namespace DentalConfig.Utils.Threading.Tasks
{
    public static class DispatcherHelper
    {
        public static bool TryBeginInvokeOnUiDispatcher(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted)
                return false;
            dispatcher.BeginInvoke(action, priority);
            return true;
        }
    }
}
