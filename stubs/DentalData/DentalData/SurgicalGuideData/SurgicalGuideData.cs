// Stand-in for the CAD host's DentalData.SurgicalGuideData.SurgicalGuideData (the surgical guide state of a jaw).
namespace DentalData.SurgicalGuideData;

public class SurgicalGuideData
{
    // The design-mode list shows the first two workflows in this order.
    public enum SurgicalGuideWorkflows
    {
        DesignGuide,
        UseDenture,
        AdjustingExistentTemplate,
        NOT_DEFINED = -1,
    }
}
