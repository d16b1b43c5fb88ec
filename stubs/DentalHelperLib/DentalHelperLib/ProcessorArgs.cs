// Stand-in for the CAD host's DentalHelperLib.ProcessorArgs: which processor to launch and for which teeth.
using DentalData;

namespace DentalHelperLib
{
    public class ProcessorArgs
    {
        public ProcessorArgs(Type processorType, List<Tooth> teeth)
        {
            ProcessorType = processorType;
            Teeth = teeth;
        }

        public Type ProcessorType { get; }

        public List<Tooth> Teeth { get; }

        public bool IgnoreProcessorLaunchCheckPossibility { get; set; }

        // Whether the launching control runs inside the wizard.
        public bool CurrentProcessorIsRunningInWizard { get; set; }

        // Whether the launched processor has to run in the wizard window.
        public bool ProcessorMustRunInWizard { get; set; }

        // Set by the launch: whether the processor was put into the wizard instead of a tool window of its own.
        public bool WasForcedIntoWizard { get; set; }
    }
}
