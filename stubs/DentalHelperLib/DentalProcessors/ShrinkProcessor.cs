// Stand-in for the CAD host's DentalProcessors.ShrinkProcessor: shrinks the marked parts of a jaw; labelling and shrinking are the host's geometry kernel.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ShrinkProcessor : IProcessor
    {
        // Set for the gingiva variant of the processor.
        public bool ShrinkGingiva { get; set; }

        // Mode 0 marks by thickness, 1 lingually, 2 clears the markers; the marking is done on the mesh by the kernel.
        public void AutoApplyNonShrinkLabels(double thickness, int mode, bool includePontics)
        {
        }
    }
}
