// Stand-in for the CAD host's DentalData.SurgicalGuideData.SurgicalGuideData (the surgical guide state of a jaw).
namespace DentalData.SurgicalGuideData;

public class SurgicalGuideData
{
    public List<SurgicalGuideLayerInformation> Layers { get; } = new();

    // The design choices made for each jaw.
    public SurgicalGuideDesignInformationOfJaws SurgicalGuideDesignInformation { get; } = new();

    // Set while a fixation guide is to be made from the surgical guide.
    public bool FixationGuideCreationIsPending { get; set; }

    public SurgicalGuideLayerInformation GetSurgicalGuideLayerByItsMergedGuideIfExisting(ToothPart mergedGuide) =>
        Layers.FirstOrDefault(layer => layer.MergedGuide == mergedGuide);

    public SurgicalGuideLayerInformation GetBaseLayerByJawTypeIfExisting(JawType jawType) =>
        Layers.FirstOrDefault(layer => layer.IsBaseLayer && layer.JawType == jawType);

    // The design-mode list shows the first two workflows in this order.
    public enum SurgicalGuideWorkflows
    {
        DesignGuide,
        UseDenture,
        AdjustingExistentTemplate,
        NOT_DEFINED = -1,
    }
    public List<SurgicalGuideLayerInformation> AllSurgicalGuideLayers => Layers;
    public bool CutIntersectingAreasForStackableGuidesDuringFreeForming { get; set; }
    public int CutTargetForStackableGuideIntersectionsDuringFreeforming { get; set; }
    public bool HasCollissionWithInvasivPartsButUserProceeds { get; set; }
    public bool HasIntersectionsBetweenStackguideAndMasterGuide { get; set; }
    public bool HasIntersectionsWithBottomAfterFreeformingButUserProceeds { get; set; }
    public bool HasIntersectionsWithClearanceObjectsButUserProceeds { get; set; }
}
