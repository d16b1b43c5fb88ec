// Stand-in for the CAD host's DentalData.ImplantConfigEngineer: edits a copy of an implant configuration.
namespace DentalData;

public class ImplantConfigEngineer
{
    // The configuration being edited.
    public ImplantConfig ImplantConfigToEngineer { get; set; }
}
