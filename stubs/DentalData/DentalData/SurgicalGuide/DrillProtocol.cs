// Stand-in for the CAD host's DentalData.SurgicalGuide.DrillProtocol (the drill protocol library entry of a surgical kit and sleeve).
namespace DentalData.SurgicalGuide;

public class DrillProtocol
{
    public bool IsSignedAndOfIntegrity { get; set; }
}
