// Stand-in for the CAD host's DentalData.LibraryServices.ConnectionGeometryType.
namespace DentalData.LibraryServices;

public enum ConnectionGeometryType
{
    Hexagon,
    NonHexagon,
}
