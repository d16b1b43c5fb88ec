// Stand-in for the CAD host's implant planning visualization preset: which views are open and which one has the focus.
namespace DentalHelperLib
{
    public class ImplantPlanningVisualizationPreset
    {
        public bool IsMainViewerOpened { get; set; } = true;

        public ImplantPlanningViewType ViewToSetFocusOn { get; set; }

        public List<ImplantPlanningViewType> OpenedViews { get; } = new List<ImplantPlanningViewType>();
    }
}
