// Stand-in for the CAD host's DentalData.SurgicalGuideData.Layer: the kind of a surgical guide layer.
namespace DentalData.SurgicalGuideData;

public enum Layer
{
    MaterialGuide,
}
