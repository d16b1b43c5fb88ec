// Stand-in for the CAD host's DentalConfig.ErrorReporting: the error log of the session (kept in memory).
namespace DentalConfig;

public static class ErrorReporting
{
    public static List<string> SessionEvents { get; } = new();
    public static List<Exception> Exceptions { get; } = new();

    public static void AddSessionEvent(string text) => SessionEvents.Add(text);
    public static void HandleException(Exception e, bool silent = false) => Exceptions.Add(e);
}
