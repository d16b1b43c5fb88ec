// Stand-in for the CAD host's DentalHelperLib.IProcessorViewModel: a launched processor's view with its processor.
namespace DentalHelperLib
{
    public interface IProcessorViewModel : System.IDisposable
    {
        IProcessor Processor { get; }
    }
}
