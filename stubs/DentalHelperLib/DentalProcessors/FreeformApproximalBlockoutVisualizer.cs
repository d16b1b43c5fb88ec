// Stand-in for the CAD host's DentalProcessors.FreeformApproximalBlockoutVisualizer (shows the approximal blockout while freeforming).
namespace DentalProcessors
{
    public class FreeformApproximalBlockoutVisualizer
    {
    }
}
