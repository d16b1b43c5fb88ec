// Stand-in for the CAD host's DentalServices.IMonitoringService, which tells which online operations are available.
namespace DentalServices;

public interface IMonitoringService
{
    bool IsOperationAvailable(OperationIds operation);

    // Asks the backend again which features it offers.
    Task GetFeatures(bool forceRefresh);

    // Whether the backend answered the last check; null before the first.
    bool? IsBackendReachable { get; }

    // The last measured connection speed, or null before the first measurement.
    Monitoring.ThroughputMeasurement LastThroughputMeasurement { get; }

    Task MeasureThroughput(bool force);
}
