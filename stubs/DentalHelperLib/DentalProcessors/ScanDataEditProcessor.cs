// Stand-in for the CAD host's DentalProcessors.ScanDataEditProcessor, the mesh editor on a jaw's scan data.
namespace DentalProcessors
{
    public class ScanDataEditProcessor : MeshEditProcessor
    {
    }
}
