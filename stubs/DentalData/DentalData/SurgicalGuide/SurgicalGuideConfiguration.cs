// Stand-in for the CAD host's DentalData.SurgicalGuide.SurgicalGuideConfiguration: the sleeve, kit and drill protocol of a tooth's surgical guide.
namespace DentalData.SurgicalGuide;

public class SurgicalGuideConfiguration
{
    public Sleeve Sleeve { get; set; }

    public Kit SurgicalKitData { get; set; }

    public DrillProtocol DrillProtocol { get; set; }
}
