// Stand-in for the CAD host's implant planning visualization preset: which views are open and which one has the focus.
namespace DentalHelperLib
{
    public class ImplantPlanningVisualizationPreset
    {
        public ImplantPlanningVisualizationPreset()
        {
        }

        public ImplantPlanningVisualizationPreset(ImplantPlanningViewTypeCollection openedViews)
        {
            OpenedViews.AddRange(openedViews);
        }

        public bool IsMainViewerOpened { get; set; } = true;

        public ImplantPlanningViewType ViewToSetFocusOn { get; set; }

        public List<ImplantPlanningViewType> OpenedViews { get; } = new List<ImplantPlanningViewType>();

        // The host's preset of the jaw bone segmentation step; its view list is the host's, none is known here.
        public static ImplantPlanningVisualizationPreset JawBoneSegmentationPreset { get; } = new ImplantPlanningVisualizationPreset(new ImplantPlanningViewTypeCollection());

        // The preset of the bone reduction profile step; its views are the host's defaults.
        public static ImplantPlanningVisualizationPreset BoneReductionProfilePreset { get; } = new ImplantPlanningVisualizationPreset();

        // The preset of the sinus segmentation step; its views are the host's defaults.
        public static ImplantPlanningVisualizationPreset SinusSegmentation { get; } = new ImplantPlanningVisualizationPreset();

        // The preset of the plain CAD steps; its views are the host's defaults.
        public static ImplantPlanningVisualizationPreset StandardCAD { get; } = new ImplantPlanningVisualizationPreset();
    }
}
