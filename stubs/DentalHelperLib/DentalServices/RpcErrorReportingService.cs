// Stand-in for the CAD host's DentalServices.RpcErrorReportingService: reports failures of online requests as session
// events.
using DentalConfig;

namespace DentalServices;

public class RpcErrorReportingService
{
    public static RpcErrorReportingService Instance { get; } = new();

    public void AddSessionEvent(RpcErrorEventType eventType, List<(string, string)> details)
        => ErrorReporting.AddSessionEvent($"{eventType}({string.Join(", ", details.Select(detail => $"{detail.Item1}=\"{detail.Item2}\""))})");
}
