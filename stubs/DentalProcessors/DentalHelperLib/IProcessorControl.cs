// Stand-in for the CAD host's DentalHelperLib.IProcessorControl, the base of the controls shown while a processor runs.
namespace DentalHelperLib;

public abstract class IProcessorControl
{
}
