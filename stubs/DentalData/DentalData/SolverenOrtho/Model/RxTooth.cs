// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.RxTooth: one prescribed tooth.
namespace DentalData.SolverenOrtho.Model;

public class RxTooth
{
    public ToothIntegrity ToothIntegrity { get; set; }
    public bool ExistsOnlyForUi { get; set; }
    public bool Extracted { get; set; }
    public bool Unmovable { get; set; }
    public bool Attachment { get; set; }
    public bool Crown { get; set; }
    public bool Veneer { get; set; }
    public GapModeSettings GapModeSettings { get; set; } = new();
}
