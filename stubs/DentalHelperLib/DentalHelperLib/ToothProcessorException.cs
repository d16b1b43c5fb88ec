// Stand-in for the CAD host's DentalHelperLib.ToothProcessorException, the error a processor step reports.
namespace DentalHelperLib;

public class ToothProcessorException : Exception
{
    public ToothProcessorException() { }
    public ToothProcessorException(string message) : base(message) { }
}
