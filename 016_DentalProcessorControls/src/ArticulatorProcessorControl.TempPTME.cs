namespace DentalProcessorControls
{
    public partial class ArticulatorProcessorControl : DentalHelperLib.IProcessorControl
    {
        public static List<string> GetPreferredArticulatorNamesInOrder(DentalHelperLib.ArticulatorSettingsXML aSettings, DentalData.Jaw Jaw) => new();
        public static int GetPreferredArticulatorNameCost(string name, List<string> names) => names.IndexOf(name);
    }
}
