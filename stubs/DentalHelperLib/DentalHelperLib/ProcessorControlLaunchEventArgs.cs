// Stand-in for the CAD host's ProcessorControlLaunchEventArgs: the result of launching a processor control.
namespace DentalHelperLib
{
    public class ProcessorControlLaunchEventArgs : System.EventArgs
    {
    }
}
