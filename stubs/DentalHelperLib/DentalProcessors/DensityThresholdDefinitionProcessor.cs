// Stand-in for the CAD host's DentalProcessors.DensityThresholdDefinitionProcessor (the processor that keeps the density threshold of the DICOM data).
using DentalHelperLib;

namespace DentalProcessors
{
    public class DensityThresholdDefinitionProcessor : IProcessor
    {
        public float ThresholdReferenceValue { get; set; }
    }
}
