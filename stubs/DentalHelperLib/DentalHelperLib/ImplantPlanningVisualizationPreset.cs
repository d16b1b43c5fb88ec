// Stand-in for the CAD host's ImplantPlanningVisualizationPreset (the implant planning view presets).
namespace DentalHelperLib
{
    public enum ImplantPlanningVisualizationPreset
    {
        BoneReductionProfilePreset
    }
}
