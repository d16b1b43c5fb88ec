// Stand-in for the CAD host's DentalData.Midas.PlanningIdSmileDesign: the planning id of a submitted smile design.
namespace DentalData.Midas;

public class PlanningIdSmileDesign : PlanningId
{
    public PlanningIdSmileDesign(int value) : base(value)
    {
    }
}
