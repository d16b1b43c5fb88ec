// Stand-in for the CAD host's DentalProcessors.DefineReferenceObjectsForImplantPlanningProcessor (the processor of the reference objects step of implant planning).
using DentalHelperLib;

namespace DentalProcessors
{
    public class DefineReferenceObjectsForImplantPlanningProcessor : IProcessor
    {
    }
}
