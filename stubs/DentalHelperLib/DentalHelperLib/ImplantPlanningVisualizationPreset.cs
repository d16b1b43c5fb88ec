// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningVisualizationPreset (which implant planning views are opened).
namespace DentalHelperLib
{
    public class ImplantPlanningVisualizationPreset
    {
        public bool IsMainViewerOpened { get; set; } = true;

        public ImplantPlanningViewType ViewToSetFocusOn { get; set; }

        public List<ImplantPlanningViewType> OpenedViews { get; set; } = new List<ImplantPlanningViewType>();
    }
}
