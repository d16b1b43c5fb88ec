// Stand-in for the CAD host's ImplantPlanningInfoFile.ImplantPlanningInformationImportManager: reads the implant planning input of the auto test system.
namespace ImplantPlanningInfoFile
{
    public class ImplantPlanningInformationImportManager
    {
        public static ImplantPlanningInformationImportManager Instance { get; } = new ImplantPlanningInformationImportManager();

        // The host's input file of the auto test system is not here: no input is found.
        public ImplantPlanningInfo GetUserInputForAutoTestSystemAutomation(string projectDir) => null;
    }
}
