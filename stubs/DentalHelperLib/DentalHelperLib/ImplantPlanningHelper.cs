// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningHelper (shared implant planning state and helpers).
using DentalData;

namespace DentalHelperLib
{
    public static class ImplantPlanningHelper
    {
        public static List<ImplantPlanningView> OpenedImplantPlanningViews { get; } = new List<ImplantPlanningView>();

        public static event EventHandler<ImplantPlanningEventArgs> OpenImplantPlanningViewEvent, CloseImplantPlanningViewEvent;

        // The angle between the axes of two planned implants. The implant axes are the host's scene geometry, absent
        // here, so the angle stays not computed (NaN).
        public static double CalculateAngleBetweenImplants(DentalData.ImplantPlanning.PlanningImplant implant1, DentalData.ImplantPlanning.PlanningImplant implant2)
        {
            return double.NaN;
        }

        public static bool ImplantPlanningOnUpperJaw(Jaw jaw)
        {
            return jaw.IsUpperJaw;
        }
    }
}
