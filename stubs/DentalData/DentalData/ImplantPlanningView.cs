// Stand-in for the CAD host's DentalData.ImplantPlanningView.
namespace DentalData;

public class ImplantPlanningView
{
}
