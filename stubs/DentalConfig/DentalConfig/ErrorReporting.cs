// Stand-in for the CAD host's error reporting (DentalConfig.ErrorReporting): keeps the meta data and writes exceptions to the trace.
using System.Diagnostics;

namespace DentalConfig
{
    public static class ErrorReporting
    {
        public static string ErrorOccured { get; set; } = "An error occurred.";

        public static string ErrorReportHeader { get; set; } = "Error";

        public static Dictionary<string, string> MetaData { get; } = new Dictionary<string, string>();

        public static void OnApplicationStartup()
        {
        }

        public static void AddMetaData(string key, string value) => MetaData[key] = value;

        public static void HandleException(Exception ex) => Trace.TraceError(ex?.ToString());

        public static void HandleException(Exception ex, bool showDialog) => HandleException(ex);

        // The report lists the meta data, one "key: value" line each; arguments name extra entries.
        public static string GenerateReportErrorInfoString(string product, Dictionary<string, object> arguments)
        {
            return string.Join(Environment.NewLine, MetaData.Select(m => m.Key + ": " + m.Value).Concat(arguments.Select(a => a.Key + ": " + a.Value)));
        }
    }
}
