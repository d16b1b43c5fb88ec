// Stand-in for the CAD host's error reporting (DentalConfig.ErrorReporting): metadata and session events are kept in memory, exceptions are written to the trace.
using System.Collections.Concurrent;
using System.Diagnostics;

namespace DentalConfig
{
    public static class ErrorReporting
    {
        private static readonly ConcurrentDictionary<string, string> _metaData = new ConcurrentDictionary<string, string>();

        public const string DateTimeStampStringFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public static readonly Guid StartGuid = Guid.NewGuid();

        public static ConcurrentQueue<string> SessionEvents { get; } = new ConcurrentQueue<string>();

        public static void AddMetaData(string key, string value) => _metaData[key] = value;

        public static string GetMetaData(string key) => _metaData.TryGetValue(key, out var value) ? value : null;

        public static void AddSessionEvent(string text) => SessionEvents.Enqueue(text);

        public static void AddSessionEventForDentalCADRPC(string text) => SessionEvents.Enqueue(text);

        public static void HandleException(Exception exception, bool silent = false, string details = null) => Trace.TraceError($"{exception}{Environment.NewLine}{details}");
    }
}
