// Stand-in for the CAD host's DentalProcessors.VirtualPreparationForCrownProcessor: the virtual preparation of a tooth for a crown.
using DentalHelperLib;

namespace DentalProcessors
{
    public class VirtualPreparationForCrownProcessor : IProcessor
    {
        public VirtualPreparationForCrownProcessor()
        {
            ControlTypeName = "DentalProcessorControls.VirtualPreparation.VirtualPreparationProcessorControl";
        }
    }
}
