// Stand-in for the CAD host's DentalProcessors.PreparationMarginDetectionProcessor: the processor that detects the margins of a case in the background.
using DentalHelperLib;

namespace DentalProcessors
{
    public class PreparationMarginDetectionProcessor : IProcessor
    {
    }
}
