// Stand-in for the CAD host's DentalProcessors.DicomSurfaceMeshEditProcessor, the mesh editor on a surface made from DICOM data.
namespace DentalProcessors
{
    public class DicomSurfaceMeshEditProcessor : MeshEditProcessor
    {
    }
}
