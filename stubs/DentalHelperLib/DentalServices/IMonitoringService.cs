// Stand-in for the CAD host's DentalServices.IMonitoringService, which tells which online operations are available.
namespace DentalServices;

public interface IMonitoringService
{
    bool IsOperationAvailable(OperationIds operation);

    // Asks the backend again which features it offers.
    Task GetFeatures(bool forceRefresh);

    // Whether the backend answered the last probe.
    bool IsBackendReachable { get; }
}
