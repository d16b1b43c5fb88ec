// Stand-in for the CAD host's DentalData.PlanningIdOrtho: the simulation id the ortho backend gave a submitted plan.
namespace DentalData;

public class PlanningIdOrtho : PlanningId
{
    public PlanningIdOrtho(int value) : base(value)
    {
    }
}
