// Stand-in for the CAD host's DentalHelperLib.ProcessorStatusChangedEventArgs: raised when a processor changes its status.
namespace DentalHelperLib
{
    public class ProcessorStatusChangedEventArgs : EventArgs
    {
    }
}
