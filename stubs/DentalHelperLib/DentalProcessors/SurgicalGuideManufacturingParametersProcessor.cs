// Stand-in for the CAD host's DentalProcessors.SurgicalGuideManufacturingParametersProcessor: the step that sets the surgical
// guide's manufacturing parameters of its teeth; highlighting the parts is the host's rendering.
using DentalHelperLib;

namespace DentalProcessors
{
    public class SurgicalGuideManufacturingParametersProcessor : IProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.SurgicalGuide.SurgicalGuideManufacturingParametersProcessorControl";

        // Highlights the parts the parameters act on; nothing is drawn here.
        public void HighlightActiveParts()
        {
        }
    }
}
