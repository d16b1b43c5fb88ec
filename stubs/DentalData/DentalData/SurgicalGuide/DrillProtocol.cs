// Stand-in for the CAD host's DentalData.SurgicalGuide.DrillProtocol (the drill protocol library entry of a surgical kit and sleeve).
namespace DentalData.SurgicalGuide;

public class DrillProtocol
{
    public bool IsSignedAndOfIntegrity { get; set; }

    public string DisplayInformationDescriptorForSelected { get; set; }
    public string DisplayInformationDescriptorForSelectedWithoutKeywords { get; set; }

    // The library entry the protocol was loaded from.
    public ImplantConfig GenericLibraryEntrySource { get; set; }

    // The kit the protocol belongs to, the sleeves (CAM descriptors) and implants (compatibility or implant IDs) it fits,
    // and the sleeve offset (mm) it is made for.
    public Kit Kit { get; set; }
    public List<string> CompatibleSleeves { get; set; } = new List<string>();
    public List<string> CompatibleImplants { get; set; } = new List<string>();
    public double SleeveOffset { get; set; }
}
