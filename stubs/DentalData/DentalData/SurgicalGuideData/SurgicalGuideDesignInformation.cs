// Stand-in for the CAD host's DentalData.SurgicalGuideData.SurgicalGuideDesignInformation: the design choices of a jaw's surgical guide.
namespace DentalData.SurgicalGuideData;

public class SurgicalGuideDesignInformation
{
    public bool EnableStackableGuideDesign { get; set; }

    // The parts the guide's bottom and the guide were designed on (held).
    public ToothPart PartUsedForBottomDesign { get; set; }
    public ToothPart PartUsedForGuideDesign { get; set; }
}
