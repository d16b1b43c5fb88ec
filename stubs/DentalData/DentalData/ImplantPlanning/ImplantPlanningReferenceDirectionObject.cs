// Stand-in for the CAD host's DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject (a reference direction part of the implant planning).
namespace DentalData.ImplantPlanning
{
    public class ImplantPlanningReferenceDirectionObject : ToothPart
    {
        public string ReferenceDirectionName { get; set; }

        // The two handle positions that span the direction.
        public KeyValuePair<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3> Handles { get; set; }
    }
}
