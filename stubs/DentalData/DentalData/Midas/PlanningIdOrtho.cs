// Stand-in for the CAD host's DentalData.Midas.PlanningIdOrtho: the id of an orthodontic planning (simulation).
namespace DentalData.Midas;

public class PlanningIdOrtho : PlanningId
{
}
