// Stand-in for the CAD host's DentalData.PlanningIdSmileDesign: the planning id of a submitted smile design.
namespace DentalData;

public class PlanningIdSmileDesign : PlanningId
{
    public PlanningIdSmileDesign(int value) : base(value)
    {
    }
}
