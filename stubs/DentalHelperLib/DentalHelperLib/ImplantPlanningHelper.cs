// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningHelper (shared implant planning state and helpers).
using DentalData;

namespace DentalHelperLib
{
    public static class ImplantPlanningHelper
    {
        public static List<ImplantPlanningView> OpenedImplantPlanningViews { get; } = new List<ImplantPlanningView>();

        public static event EventHandler<ImplantPlanningEventArgs> OpenImplantPlanningViewEvent, CloseImplantPlanningViewEvent;

        public static bool ImplantPlanningOnUpperJaw(Jaw jaw)
        {
            return jaw.IsUpperJaw;
        }
    }
}
