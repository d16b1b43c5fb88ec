// Stand-in for the CAD host's ProcessorControlLaunchEventArgs: the result of launching a processor control.
namespace DentalHelperLib
{
    public class ProcessorControlLaunchEventArgs : System.EventArgs
    {
        // The window the launched control is hosted in.
        public System.Windows.Window HostingWindow { get; set; }

        // The launched control.
        public IProcessorViewModel Control { get; set; }
    }
}
