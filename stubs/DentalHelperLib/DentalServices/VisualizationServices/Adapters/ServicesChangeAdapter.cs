// Stand-in for the CAD host's DentalServices.VisualizationServices.Adapters.ServicesChangeAdapter: runs service callbacks on
// the UI thread.
namespace DentalServices.VisualizationServices.Adapters
{
    public static class ServicesChangeAdapter
    {
        // Queues the callback on the application's dispatcher (at once without one); a timeout of -1 waits without limit.
        public static void TriggerUICallback(Action callback, int timeoutMilliseconds)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
                callback();
            else
                dispatcher.BeginInvoke(callback);
        }
    }
}
