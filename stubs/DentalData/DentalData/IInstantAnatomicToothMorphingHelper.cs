// Stand-in for the CAD host's DentalData.IInstantAnatomicToothMorphingHelper.
namespace DentalData;

public interface IInstantAnatomicToothMorphingHelper
{
}
