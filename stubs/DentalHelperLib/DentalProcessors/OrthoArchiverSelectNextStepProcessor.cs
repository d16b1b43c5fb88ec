// Stand-in for the CAD host's DentalProcessors.OrthoArchiverSelectNextStepProcessor: the ortho step that asks what comes next.
using DentalHelperLib;

namespace DentalProcessors
{
    public class OrthoArchiverSelectNextStepProcessor : IProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.Ortho.OrthoArchiverSelectNextStepProcessorControl";
    }
}
