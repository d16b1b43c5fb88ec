// Stand-in for the CAD host's DentalProcessors.DuplicateDentureMeshEditProcessor, the mesh editor on a duplicate denture scan.
namespace DentalProcessors
{
    public class DuplicateDentureMeshEditProcessor : MeshEditProcessor
    {
    }
}
