// Stand-in for the CAD host's DentalProcessors.VirtualPreparationForVeneerProcessor: the virtual preparation of a tooth for a veneer.
using DentalHelperLib;

namespace DentalProcessors
{
    public class VirtualPreparationForVeneerProcessor : IProcessor
    {
        public VirtualPreparationForVeneerProcessor()
        {
            ControlTypeName = "DentalProcessorControls.VirtualPreparation.VirtualPreparationProcessorControl";
        }
    }
}
