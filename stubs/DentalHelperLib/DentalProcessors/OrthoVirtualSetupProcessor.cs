// Stand-in for the CAD host's DentalProcessors.OrthoVirtualSetupProcessor: the ortho virtual tooth setup (intermediate
// steps of tooth movements) on the jaw; the tooth movement kernel and the ortho cloud backend are the host's.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class OrthoVirtualSetupProcessor : IProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.Ortho.OrthoVirtualSetupProcessorControl";
    }
}
