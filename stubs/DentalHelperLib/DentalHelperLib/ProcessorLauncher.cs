// Stand-in for the CAD host's ProcessorLauncher contract (a window that launches processors).
namespace DentalHelperLib
{
    public interface ProcessorLauncher
    {
    }
}
