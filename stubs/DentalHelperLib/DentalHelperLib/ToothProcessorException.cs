// Stand-in for the CAD host's DentalHelperLib.ToothProcessorException.
namespace DentalHelperLib;

public class ToothProcessorException : Exception
{
}
