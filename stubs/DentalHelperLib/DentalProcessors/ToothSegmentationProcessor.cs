// Stand-in for the CAD host's DentalProcessors.ToothSegmentationProcessor: cuts a tooth mesh out of its input part along a
// margin (the cut and the mesh generation are the host's geometry kernel).
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ToothSegmentationProcessor : IProcessor
    {
        // The scans a tooth is segmented from.
        public static ToothPartTypeCollection InputPartTypes => ToothPartTypeCollection.ScanDataOfJaw;
        // The part this step generated on the current tooth; null until one is generated.
        public ToothPart GeneratedToothPart { get; set; }

        public bool IsCurrentPathSegmented { get; set; }

        // Whether the host is generating the tooth part right now.
        public bool IsRunning { get; set; }

        public Tooth CurrentTooth => ApplicableTeeth.FirstOrDefault();

        // The host fits the generated mesh to the margin; nothing is fitted here.
        public void AdjustGeneratedMeshToMargin()
        {
        }
    }
}
