// Stand-in for the CAD host's arrangements of the implant planning views the user made, per processor.
namespace DentalHelperLib
{
    public class ImplantPlanningViewUserArrangements
    {
        public Dictionary<string, ImplantPlanningVisualizationPreset> ArrangementOfProcessor { get; } = new Dictionary<string, ImplantPlanningVisualizationPreset>();

        public void AddArrangementForProcessor(string processorName, ImplantPlanningVisualizationPreset preset) => ArrangementOfProcessor[processorName] = preset;
    }
}
