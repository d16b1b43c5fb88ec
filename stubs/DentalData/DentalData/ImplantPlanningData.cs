// Stand-in for the CAD host's DentalData.ImplantPlanningData.
namespace DentalData;

public class ImplantPlanningData
{
}
