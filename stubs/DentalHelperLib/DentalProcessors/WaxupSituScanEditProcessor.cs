// Stand-in for the CAD host's DentalProcessors.WaxupSituScanEditProcessor, the mesh editor on a wax-up situation scan.
namespace DentalProcessors
{
    public class WaxupSituScanEditProcessor : MeshEditProcessor
    {
    }
}
