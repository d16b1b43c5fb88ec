// Stand-in for the CAD host's error reporting (DentalConfig.ErrorReporting): keeps the session log and the handled exceptions in memory.
namespace DentalConfig
{
    public static class ErrorReporting
    {
        public static List<string> SessionEvents { get; } = new List<string>();

        public static List<Exception> HandledExceptions { get; } = new List<Exception>();

        public static void AddSessionEvent(string sessionEvent)
        {
            lock (SessionEvents)
                SessionEvents.Add(sessionEvent);
        }

        // The stand-in shows no dialog; showMessageBox is accepted as the host's callers pass it.
        public static void HandleException(Exception ex, bool showMessageBox = true, string additionalInfo = null)
        {
            lock (HandledExceptions)
                HandledExceptions.Add(ex);
            AddSessionEvent(additionalInfo == null ? ex.ToString() : ex + " " + additionalInfo);
        }
    }
}
