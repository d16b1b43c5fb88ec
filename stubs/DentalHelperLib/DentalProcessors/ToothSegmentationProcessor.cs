// Stand-in for the CAD host's DentalProcessors.ToothSegmentationProcessor: its input part types.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ToothSegmentationProcessor : IProcessor
    {
        // The scans a tooth is segmented from.
        public static ToothPartTypeCollection InputPartTypes => ToothPartTypeCollection.ScanDataOfJaw;
    }
}
