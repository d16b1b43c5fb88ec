// Stand-in for the CAD host's DentalConfig.ErrorReportingService: keeps reported exceptions and session events in memory.
namespace DentalConfig;

public class ErrorReportingService : IErrorReportingService
{
    public static List<Exception> Handled { get; } = new List<Exception>();
    public static List<string> SessionEvents { get; } = new List<string>();

    public void HandleException(Exception exception, bool silent = false)
    {
        lock (Handled)
            Handled.Add(exception);
    }

    public void AddSessionEvent(string text)
    {
        lock (SessionEvents)
            SessionEvents.Add(text);
    }

    public string GetMetaData(string key) => null;
}
