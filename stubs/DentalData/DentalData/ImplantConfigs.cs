// Stand-in for the CAD host's DentalData.ImplantConfigs (the implant library selections of a tooth).
namespace DentalData;

public class ImplantConfigs
{
    // The implant selected for the tooth in the implant planning.
    public ImplantConfig ImplantForImplantPlanningConfig { get; set; }
}
