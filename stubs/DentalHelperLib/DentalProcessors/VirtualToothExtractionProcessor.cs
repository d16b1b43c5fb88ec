// Stand-in for the CAD host's DentalProcessors.VirtualToothExtractionProcessor: removes a tooth virtually from the scan.
using DentalHelperLib;

namespace DentalProcessors
{
    public class VirtualToothExtractionProcessor : IProcessor
    {
        // Cutting the tooth out of the scan is geometry work: nothing is extracted, so it fails.
        public static bool Extract(DentalData.ToothPart sourceScan, int arg2, int arg3, CopyAndPasteToothProcessor.Segment segment) => false;
    }
}
