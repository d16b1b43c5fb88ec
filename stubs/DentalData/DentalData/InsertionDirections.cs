// Stand-in for the CAD host's DentalData.InsertionDirections.
namespace DentalData;

public enum InsertionDirections
{
    Occlusal,
    Insertion,
}
