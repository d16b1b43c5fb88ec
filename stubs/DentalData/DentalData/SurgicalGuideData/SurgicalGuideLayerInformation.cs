// Stand-in for the CAD host's persisted surgical guide layer (DentalData.SurgicalGuideData): its name, jaw, parts, stacking state and merged guide.
namespace DentalData.SurgicalGuideData;

public class SurgicalGuideLayerInformation
{
    private readonly List<ToothPart> _containedParts = new List<ToothPart>();

    public string Name { get; set; }

    public JawType JawType { get; set; }

    public bool IsBaseLayer { get; set; }

    public bool IsUsedAsStackableLayer { get; set; }

    public bool IsVisible { get; set; }

    public bool MasterGuideWasUnsetAsBaseLayer { get; set; }

    public Layer LayerType { get; set; }

    public ToothPart MergedGuide { get; set; }

    public bool IsMergedGuideIntersectingWithStackedGuide { get; set; }

    public List<ToothPart> GetContainedParts() => _containedParts;

    public void SetContainedParts(List<ToothPart> parts)
    {
        _containedParts.Clear();
        _containedParts.AddRange(parts);
    }

    public void RemovePart(ToothPart part) => _containedParts.Remove(part);

    public bool ContainsThisPartType(ToothPartType partType) => _containedParts.Any(part => part.PartType == partType);
}
