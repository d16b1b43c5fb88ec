// Stand-in for the CAD host's DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject (a reference direction part of the implant planning).
namespace DentalData.ImplantPlanning
{
    public class ImplantPlanningReferenceDirectionObject : ToothPart
    {
        public string ReferenceDirectionName { get; set; }
    }
}
