// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningViewType (the kind of a secondary implant planning view).
namespace DentalHelperLib
{
    public enum ImplantPlanningViewType
    {
        Undefined,
        Axial,
        JawAxis,
        AnyPanoramic,
        EmergenceProfile,
        Secondary2D,
        Panoramic,
        scanbodyview,
    }
}
