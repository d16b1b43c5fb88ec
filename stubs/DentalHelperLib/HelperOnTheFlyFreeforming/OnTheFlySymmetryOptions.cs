// Stand-in for the CAD host's HelperOnTheFlyFreeforming.OnTheFlySymmetryOptions: how the symmetry mirrors a changed tooth onto its contralateral one.
namespace HelperOnTheFlyFreeforming;

public class OnTheFlySymmetryOptions
{
    public bool MirrorDuringScalingOnly { get; set; }
    public bool KeepRelativeScaleAccordingOppositeTooth { get; set; }
    public bool KeepExactScaleAccordingOppositeTooth { get; set; }
    public bool KeepExactIncisalDistancesByMirroring { get; set; }
    public bool EnforceFrontSymmetry { get; set; }
    public bool KeepExactFeatureStructure { get; set; }
    public bool KeepExactSymmetryPlane { get; set; }
}
