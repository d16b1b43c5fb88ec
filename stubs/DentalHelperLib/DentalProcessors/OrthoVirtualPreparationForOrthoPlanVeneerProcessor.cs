// Stand-in for the CAD host's DentalProcessors.OrthoVirtualPreparationForOrthoPlanVeneerProcessor: the virtual preparation for a veneer of an ortho restorative plan.
using DentalHelperLib;

namespace DentalProcessors
{
    public class OrthoVirtualPreparationForOrthoPlanVeneerProcessor : IProcessor
    {
        public OrthoVirtualPreparationForOrthoPlanVeneerProcessor()
        {
            ControlTypeName = "DentalProcessorControls.Ortho.OrthoVirtualPreparationProcessorControl";
        }
    }
}
