// Stand-in for the CAD host's DentalData.Midas.PlanningId: the id of a jaw's planning in the cloud backend.
namespace DentalData.Midas;

public abstract class PlanningId
{
}
