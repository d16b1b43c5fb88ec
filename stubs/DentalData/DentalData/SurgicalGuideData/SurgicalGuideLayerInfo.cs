// Stand-in for the CAD host's surgical guide layer of a jaw (DentalData.SurgicalGuideData): a stacked guide layer and its merged guide.
namespace DentalData.SurgicalGuideData;

public class SurgicalGuideLayerInfo
{
    public ToothPart MergedGuide { get; set; }

    public bool IsMergedGuideIntersectingWithStackedGuide { get; set; }
}
