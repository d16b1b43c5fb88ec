// Stand-in for the CAD host's DentalHelperLib.NonInteractiveProcessorControl, the base of processor controls that need no user input.
namespace DentalHelperLib
{
    public class NonInteractiveProcessorControl : IProcessorControl
    {
    }
}
