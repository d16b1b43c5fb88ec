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
    }
}
