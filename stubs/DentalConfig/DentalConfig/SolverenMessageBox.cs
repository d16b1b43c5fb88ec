// Stand-in for the CAD host's DentalConfig.SolverenMessageBox (no window here: the message goes to the error log).
namespace DentalConfig;

public static class SolverenMessageBox
{
    public static void Show(string message) => ErrorReporting.AddSessionEvent("MessageBox: " + message);
}
