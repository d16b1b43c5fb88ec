// Stand-in for the CAD host's DentalProcessors.ImplantPlanningProcessorBase, the base of the implant planning processors.
using DentalHelperLib;

namespace DentalProcessors
{
    public abstract class ImplantPlanningProcessorBase : IProcessor
    {
        // The view arrangement the host loads from the user's file for the processor; the file is the host's.
        public static (string ProcessorName, ImplantPlanningVisualizationPreset Preset)? CurrentViewUserArrangement { get; private set; }

        public static void SetImplantPlanningViewUserArrangementsFromFile(string processorName, ImplantPlanningVisualizationPreset preset)
        {
            CurrentViewUserArrangement = (processorName, preset);
        }
    }
}
