// Stand-in for the CAD host's DentalData.AdjustingOcclusionsParam: the configured cusp thresholds of one tooth for adjusting occlusions.
namespace DentalData;

public class AdjustingOcclusionsParam
{
    public int toothnumber;
    public double threshold_cusp1;
    public double threshold_cusp2;
    public double threshold_cusp3;
    public double threshold_cusp4;
    public double threshold_cusp5;
    public bool[] cusp_requires_occlusion;
}
