// Stand-in for the CAD host's DentalData.Config.VisualizeDistanceModeComboBox, which entry of the distance mode box is selected at start.
namespace DentalData.Config;

public enum VisualizeDistanceModeComboBox
{
    Initial,
    First,
    Second,
    Third,
}
