// Stand-in for the CAD host's DentalData.MinThicknessSpecialHandling.
namespace DentalData;

public enum MinThicknessSpecialHandling
{
    None,
}
