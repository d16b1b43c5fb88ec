// Stand-in for the CAD host's DentalData.ImplantPlanningHelper.
namespace DentalData;

public static class ImplantPlanningHelper
{
    public static List<ImplantPlanningView> OpenedImplantPlanningViews { get; } = new();
}
