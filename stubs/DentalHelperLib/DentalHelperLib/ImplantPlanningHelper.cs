// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningHelper (shared implant planning state and helpers).
using DentalData;

namespace DentalHelperLib
{
    public static class ImplantPlanningHelper
    {
        public static bool ImplantPlanningOnUpperJaw(Jaw jaw)
        {
            return jaw.IsUpperJaw;
        }
    }
}
