// Stand-in for the CAD host's DentalData.Midas.PlanningIdOrtho: the id of an orthodontic planning (the simulation id the
// ortho backend gave a submitted plan).
namespace DentalData.Midas;

public class PlanningIdOrtho : PlanningId
{
    public PlanningIdOrtho(int value) : base(value)
    {
    }
}
