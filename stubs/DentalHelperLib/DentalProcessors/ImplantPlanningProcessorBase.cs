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

        // The output of the planning steps (implants, guides) is the host's; none is kept here, so there is nothing to delete.
        public static bool DeleteImplantPlanningOutputData(DentalData.Jaw jaw, bool askUser) => true;
    }
}
