// Stand-in for the CAD host's DentalHelperLib.DistanceToAntagonistVisualizationLock: keeps the distance-to-antagonist colouring off while held.
namespace DentalHelperLib;

public class DistanceToAntagonistVisualizationLock : IDisposable
{
    public DistanceToAntagonistVisualizationLock()
    {
    }

    public DistanceToAntagonistVisualizationLock(bool disable)
    {
    }

    public void Dispose()
    {
    }
}
