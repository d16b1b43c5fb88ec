// Stand-in for the CAD host's DentalProcessors.ScanDataEditProcessor, the mesh editor on a jaw's scan data.
namespace DentalProcessors
{
    public class ScanDataEditProcessor : MeshEditProcessor
    {
        // The scan data edit step the project uses; the host may choose a derived one, here it is this one.
        public static Type GetBestScanDataEditProcessorTypeForCurrentProject(DentalData.Jaw jaw) => typeof(ScanDataEditProcessor);
    }
}
