// Stand-in for the CAD host's persisted surgical guide layer (DentalData.SurgicalGuideData): its name, jaw, parts and stacking state.
namespace DentalData.SurgicalGuideData;

public class SurgicalGuideLayerInformation
{
}
