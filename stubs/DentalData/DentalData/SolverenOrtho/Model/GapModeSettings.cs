// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.GapModeSettings: the gap mode prescribed for a tooth gap.
namespace DentalData.SolverenOrtho.Model;

public class GapModeSettings
{
    public OrthoGapMode SelectedMode { get; set; }
    public bool IsGapSizeSetByUser { get; set; }
    public double GapSize { get; set; }
    public double AutomaticGapSize { get; set; }
}
