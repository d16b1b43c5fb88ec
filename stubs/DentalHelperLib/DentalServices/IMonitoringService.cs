// Stand-in for the CAD host's DentalServices.IMonitoringService, which tells which online operations are available.
namespace DentalServices;

public interface IMonitoringService
{
    bool IsOperationAvailable(OperationIds operation);

    // Asks the backend again which features it offers.
    Task GetFeatures(bool forceRefresh);

    // Whether the cloud backend answered the last connectivity check (null: not checked).
    bool? IsBackendReachable { get; }

    Task ForceConnectivityCheckAsync();

    // The last measured upload and download rates (null: not measured).
    IMonitoringService.ThroughputMeasurement LastThroughputMeasurement { get; }

    Task MeasureThroughput(bool force);

    // A measured transfer rate to the cloud backend.
    public class ThroughputMeasurement
    {
        public double UploadBytesPerSecond { get; set; }
    }
}
