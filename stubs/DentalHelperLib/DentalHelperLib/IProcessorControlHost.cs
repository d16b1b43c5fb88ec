// Stand-in for the CAD host's IProcessorControlHost contract (what hosts a processor control).
namespace DentalHelperLib
{
    public interface IProcessorControlHost
    {
    }
}
