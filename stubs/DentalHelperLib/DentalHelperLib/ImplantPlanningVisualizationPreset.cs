// Stand-in for the CAD host's ImplantPlanningVisualizationPreset (the implant planning view presets): the views a preset opens.
namespace DentalHelperLib
{
    public class ImplantPlanningVisualizationPreset
    {
        public ImplantPlanningVisualizationPreset(ImplantPlanningViewTypeCollection openedViews)
        {
            OpenedViews = openedViews;
        }

        public ImplantPlanningViewTypeCollection OpenedViews { get; }

        // The host's preset of the jaw bone segmentation step; its view list is the host's, none is known here.
        public static ImplantPlanningVisualizationPreset JawBoneSegmentationPreset { get; } = new ImplantPlanningVisualizationPreset(new ImplantPlanningViewTypeCollection());
    }
}
