// Stand-in for the CAD host's DentalServices.DentalServiceFactory. With no cloud backend here no operation is
// available unless a caller marks it so.
namespace DentalServices;

public static class DentalServiceFactory
{
    public class MonitoringService : IMonitoringService
    {
        public HashSet<OperationIds> AvailableOperations { get; } = new();

        public bool IsOperationAvailable(OperationIds operation) => AvailableOperations.Contains(operation);

        // There is no backend to ask here: the available operations stay as set.
        public Task GetFeatures(bool forceRefresh) => Task.CompletedTask;

        // Reachable as far as the factory's online state says.
        public bool? IsBackendReachable => IsBackendOnline;

        // There is no backend to check here: the state stays as set.
        public Task ForceConnectivityCheckAsync() => Task.CompletedTask;

        public IMonitoringService.ThroughputMeasurement LastThroughputMeasurement { get; set; }

        // Nothing to measure against here: no measurement is made.
        public Task MeasureThroughput(bool force) => Task.CompletedTask;
    }

    public static IMonitoringService MonitoringServiceInstance { get; set; } = new MonitoringService();

    // No cloud backend is reachable here unless a caller says so; setting it raises ConnectivityChanged.
    private static bool isBackendOnline;

    public static bool IsBackendOnline
    {
        get => isBackendOnline;
        set
        {
            if (isBackendOnline == value) return;
            isBackendOnline = value;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
        }
    }

    public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    // Starts a connectivity check without waiting for it.
    public static void ForceConnectivityCheckAsyncFireAndForget(System.Windows.Threading.Dispatcher dispatcher, object sender, bool showErrors)
    {
        _ = MonitoringServiceInstance?.ForceConnectivityCheckAsync();
    }

    // The check started with no dispatcher to report on.
    public static void ForceConnectivityCheckAsyncFireAndForget(object sender) => ForceConnectivityCheckAsyncFireAndForget(null, sender, false);
}
