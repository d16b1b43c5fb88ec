// Stand-in for the CAD host's DentalProcessors.SelectNextStepProcessor: the wizard step that asks what comes next.
using DentalHelperLib;

namespace DentalProcessors
{
    public class SelectNextStepProcessor : IProcessor
    {
        // The option the user chose last in this step.
        public NextStepOption LastSelectedNextStepOption { get; set; }
    }
}
