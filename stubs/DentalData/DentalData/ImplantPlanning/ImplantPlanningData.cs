// Stand-in for the CAD host's implant planning data of a jaw (its jaw axes).
using DentalBaseDotNet;

namespace DentalData.ImplantPlanning
{
    public class ImplantPlanningData
    {
        public Vec3 JawAxisTop { get; set; }

        public Vec3 JawAxisLeft { get; set; }

        public Vec3 JawAxisFront { get; set; }
    }
}
