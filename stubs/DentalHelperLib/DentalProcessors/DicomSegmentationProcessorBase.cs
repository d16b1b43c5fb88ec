// Stand-in for the CAD host's DentalProcessors.DicomSegmentationProcessorBase, the base of the DICOM segmentation processors.
using DentalHelperLib;

namespace DentalProcessors
{
    public class DicomSegmentationProcessorBase : IProcessor
    {
        public AsyncAwaitHelper AsyncAwaitHelperThatIsResponsibleForCurrentProcessorRun { get; set; }
    }
}
