// Stand-in for the CAD host's DentalData.ImplantPlanning.ImplantPlanningToothPart, a tooth part of the implant planning.
namespace DentalData.ImplantPlanning
{
    public class ImplantPlanningToothPart : ToothPart
    {
    }
}
