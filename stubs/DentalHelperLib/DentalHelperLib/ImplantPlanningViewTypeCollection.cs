// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningViewTypeCollection: a list of implant planning view kinds.
namespace DentalHelperLib
{
    public class ImplantPlanningViewTypeCollection : List<ImplantPlanningViewType>
    {
        public ImplantPlanningViewTypeCollection(params ImplantPlanningViewType[] types) : base(types)
        {
        }
    }
}
