// Stand-in for the CAD host's DentalData.SurgicalGuideData.SurgicalGuideData (the surgical guide state of a jaw).
namespace DentalData.SurgicalGuideData;

public class SurgicalGuideData
{
    public List<SurgicalGuideLayerInfo> Layers { get; } = new();

    // Set while a fixation guide is to be made from the surgical guide.
    public bool FixationGuideCreationIsPending { get; set; }

    public SurgicalGuideLayerInfo GetSurgicalGuideLayerByItsMergedGuideIfExisting(ToothPart mergedGuide) =>
        Layers.FirstOrDefault(layer => layer.MergedGuide == mergedGuide);

    // The design-mode list shows the first two workflows in this order.
    public enum SurgicalGuideWorkflows
    {
        DesignGuide,
        UseDenture,
        AdjustingExistentTemplate,
        NOT_DEFINED = -1,
    }
}
