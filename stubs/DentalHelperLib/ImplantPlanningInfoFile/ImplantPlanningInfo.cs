// Stand-in for the CAD host's ImplantPlanningInfoFile.ImplantPlanningInfo: the implant planning input of a project.
namespace ImplantPlanningInfoFile
{
    public class ImplantPlanningInfo
    {
        public List<SinusSegmentationInfo> SinusSegmentationInfos { get; set; }
    }
}
