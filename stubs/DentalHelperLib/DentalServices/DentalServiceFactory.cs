// Stand-in for the CAD host's DentalServices.DentalServiceFactory. With no cloud backend here no operation is
// available unless a caller marks it so.
namespace DentalServices;

public static class DentalServiceFactory
{
    public class MonitoringService : IMonitoringService
    {
        public HashSet<OperationIds> AvailableOperations { get; } = new();

        public bool IsOperationAvailable(OperationIds operation) => AvailableOperations.Contains(operation);
    }

    public static IMonitoringService MonitoringServiceInstance { get; set; } = new MonitoringService();
}
