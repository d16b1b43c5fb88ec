// Stand-in for the CAD host's DentalConfig.SolverenLogger: reported errors go to the error reporting.
namespace DentalConfig;

public class SolverenLogger
{
    public static SolverenLogger Instance { get; } = new SolverenLogger();

    public void ReportException(object sender, Exception exception) => ErrorReporting.HandleException(exception, showMessageBox: false);
}
