// Stand-in for the CAD host's DentalProcessors.StartSmileDesignProcessor: the wizard step that offers the smile design.
using DentalHelperLib;

namespace DentalProcessors
{
    public class StartSmileDesignProcessor : IProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.StartSmileDesignProcessorControl";
    }
}
