// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningHelper (shared implant planning state and helpers).
using DentalData;

namespace DentalHelperLib
{
    public static class ImplantPlanningHelper
    {
        public static List<ImplantPlanningView> OpenedImplantPlanningViews { get; } = new List<ImplantPlanningView>();

        public static event EventHandler<ImplantPlanningEventArgs> OpenImplantPlanningViewEvent, CloseImplantPlanningViewEvent;

        // Leaves out the objects that implant planning does not allow to be moved; the host knows which, so all are kept here.
        public static List<DentalBaseDotNet.ViewerObject> FilterOutViewerObjectsAllowedToBeMovedInImplantPlanningMode(List<DentalBaseDotNet.ViewerObject> objects)
        {
            return objects;
        }

        public static bool ImplantPlanningOnUpperJaw(Jaw jaw)
        {
            return jaw.IsUpperJaw;
        }
    }
}
