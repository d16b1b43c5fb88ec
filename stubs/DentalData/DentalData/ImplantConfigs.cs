// Stand-in for the CAD host's DentalData.ImplantConfigs (the implant library selections of a tooth).
namespace DentalData;

public class ImplantConfigs
{
    // The implant selected for the tooth in the implant planning.
    public ImplantConfig ImplantForImplantPlanningConfig { get; set; }

    // The stock abutment and the abutment interface (titanium base) selected for the tooth.
    public ImplantConfig StockAbutmentConfig { get; set; }
    public ImplantConfig AbutmentInterfaceConfig { get; set; }
}
