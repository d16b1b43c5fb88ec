// Stand-in for the CAD host's error reporting (DentalConfig.ErrorReporting): writes the exception and session events to the trace.
using System.Diagnostics;

namespace DentalConfig
{
    public static class ErrorReporting
    {
        public static void HandleException(Exception ex) => Trace.TraceError(ex.ToString());

        public static void AddSessionEvent(string sessionEvent) => Trace.TraceInformation(sessionEvent);
    }
}
