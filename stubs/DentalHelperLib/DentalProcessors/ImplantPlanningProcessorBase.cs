// Stand-in for the CAD host's DentalProcessors.ImplantPlanningProcessorBase: here only the view arrangement of a step.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ImplantPlanningProcessorBase : IProcessor
    {
        // The user's arrangement of the step's views is kept by the host; without it the step's preset applies.
        public static void SetImplantPlanningViewUserArrangementsFromFile(string processorName, ImplantPlanningVisualizationPreset preset)
        {
            ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset = preset;
        }
    }
}
