// Stand-in for the CAD host's DentalData.ImplantPlanning.PlanningImplant (a planned implant object of the scene).
using DentalBaseDotNet;

namespace DentalData.ImplantPlanning
{
    public class PlanningImplant : ViewerObject, IImplantInformation
    {
        // The tooth the implant is planned for.
        public Tooth Tooth { get; set; }
    }
}
