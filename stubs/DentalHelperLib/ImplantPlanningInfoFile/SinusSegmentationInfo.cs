// Stand-in for the CAD host's ImplantPlanningInfoFile.SinusSegmentationInfo: one sinus segmentation of the implant planning input.
using DentalBaseDotNet;

namespace ImplantPlanningInfoFile
{
    public class SinusSegmentationInfo
    {
        public double SegmentationUpperThreshold { get; set; }

        public Vec3 ClickPointSecondViewAxial { get; set; }
    }
}
