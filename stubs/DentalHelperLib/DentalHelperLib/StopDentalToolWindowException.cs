// Stand-in for the CAD host's DentalHelperLib.StopDentalToolWindowException: the tool window is being closed.
namespace DentalHelperLib;

public class StopDentalToolWindowException : Exception
{
}
