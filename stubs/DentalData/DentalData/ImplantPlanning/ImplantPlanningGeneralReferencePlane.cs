// Stand-in for the CAD host's DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane (a reference plane part of the implant planning).
namespace DentalData.ImplantPlanning
{
    public class ImplantPlanningGeneralReferencePlane : ToothPart
    {
        public string ReferencePlaneName { get; set; }
    }
}
