// Stand-in for the CAD host's DentalConfig exception extensions: reports an exception to the error reporting.
namespace DentalConfig;

public static class ExceptionReportingExtensions
{
    public static void ReportException(this Exception exception) => ErrorReporting.HandleException(exception, showMessageBox: false);
}
