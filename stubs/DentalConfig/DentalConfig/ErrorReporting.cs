// Stand-in for the CAD host's error reporting (DentalConfig.ErrorReporting): keeps the session log, the meta data and the handled exceptions in memory.
namespace DentalConfig
{
    public static class ErrorReporting
    {
        public static List<string> SessionEvents { get; } = new List<string>();

        public static List<Exception> HandledExceptions { get; } = new List<Exception>();

        public static string ErrorOccured { get; set; } = "An error occurred.";

        public static string ErrorReportHeader { get; set; } = "Error";

        public static Dictionary<string, string> MetaData { get; } = new Dictionary<string, string>();

        public static void OnApplicationStartup()
        {
        }

        public const string DateTimeStampStringFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public static readonly Guid StartGuid = Guid.NewGuid();

        public static void AddMetaData(string key, string value)
        {
            lock (MetaData)
                MetaData[key] = value;
        }

        public static void AddSessionEventForDentalCADRPC(string sessionEvent) => AddSessionEvent(sessionEvent);

        // The session event with the reason of the online request it belongs to.
        public static void AddSessionEventForDentalCADRPC(string sessionEvent, string requestReason)
            => AddSessionEvent(requestReason == null ? sessionEvent : sessionEvent + " [" + requestReason + "]");

        // The session event with the reason of the online request it belongs to.
        public static void AddSessionEventForDentalCADRPC(string sessionEvent, bool logToSessionEvent = false, string a = null, string b = null, string c = null, string mServiceRequestReasonText = null)
            => AddSessionEvent(mServiceRequestReasonText == null ? sessionEvent : sessionEvent + " [" + mServiceRequestReasonText + "]");

        // Runs the action; an exception is handled (reported under the name) instead of thrown.
        public static Task RunErrorHandledAction(Action action, string name)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                HandleException(new Exception(name, ex), false);
            }
            return Task.CompletedTask;
        }

        public static string GetMetaData(string key) => MetaData.GetValueOrDefault(key);

        // Reports the error with the error report popup, without waiting for it.
        public static void SendErrorReportWithPopupAllwaysFireAndForget(Exception ex) => HandleException(ex, showMessageBox: true);

        public static void HandleException(Exception ex, bool informAboutIssue, string additionalInfo, bool silent) => HandleException(ex, informAboutIssue, additionalInfo);

        // exceptionIfApproriate: whether the host may rethrow it (in its debug builds); the stand-in records it as the others.
        public static void HandleException(Exception ex, bool exceptionIfApproriate) => HandleException(ex, showMessageBox: true);

        // shutDownApplicationOtherWiseOnlyWarning: whether the host ends the program after reporting; the stand-in only records it.
        public static void HandleException(Exception ex, bool shutDownApplicationOtherWiseOnlyWarning, params object[] context) => HandleException(ex, showMessageBox: true);

        public static void AddSessionEvent(string sessionEvent)
        {
            lock (SessionEvents)
                SessionEvents.Add(sessionEvent);
        }

        // The stand-in shows no dialog; showMessageBox is accepted as the host's callers pass it.
        // An exception expected now and then: recorded without a message.
        public static void FilterException(Exception ex, string additionalInfo) => HandleException(ex, false, additionalInfo);

        public static void HandleException(Exception ex, bool showMessageBox = true, string additionalInfo = null)
        {
            lock (HandledExceptions)
                HandledExceptions.Add(ex);
            AddSessionEvent(additionalInfo == null ? ex?.ToString() : ex + " " + additionalInfo);
        }

        // The report lists the meta data, one "key: value" line each; arguments name extra entries.
        public static string GenerateReportErrorInfoString(string product, Dictionary<string, object> arguments)
        {
            return string.Join(Environment.NewLine, MetaData.Select(m => m.Key + ": " + m.Value).Concat(arguments.Select(a => a.Key + ": " + a.Value)));
        }

        // The session event of an online request, with the reason of the request; includeStackTrace asks the host to add the caller's stack.
        public static void AddSessionEventForDentalCADRPC(string sessionEvent, bool includeStackTrace, string serviceRequestReason)
            => AddSessionEvent(serviceRequestReason == null ? sessionEvent : sessionEvent + " [" + serviceRequestReason + "]");

        // An online request that gave no result.
        public static void AddSessionEventForDentalCADRPCMissingResultError(string sessionEvent, string operation, string details = null, string serviceRequestReason = null)
            => AddSessionEvent(sessionEvent + " (" + operation + ")" + (serviceRequestReason == null ? "" : " [" + serviceRequestReason + "]"));

        // An online request the user cancelled.
        public static void AddSessionEventForDentalCADRPCCancellation(string sessionEvent, string serviceRequestReason = null)
            => AddSessionEvent(serviceRequestReason == null ? sessionEvent : sessionEvent + " [" + serviceRequestReason + "]");
    }
}
