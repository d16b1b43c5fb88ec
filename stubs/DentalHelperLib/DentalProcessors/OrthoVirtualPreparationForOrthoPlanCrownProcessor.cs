// Stand-in for the CAD host's DentalProcessors.OrthoVirtualPreparationForOrthoPlanCrownProcessor: the virtual preparation for a crown of an ortho restorative plan.
using DentalHelperLib;

namespace DentalProcessors
{
    public class OrthoVirtualPreparationForOrthoPlanCrownProcessor : IProcessor
    {
        public OrthoVirtualPreparationForOrthoPlanCrownProcessor()
        {
            ControlTypeName = "DentalProcessorControls.Ortho.OrthoVirtualPreparationProcessorControl";
        }
    }
}
