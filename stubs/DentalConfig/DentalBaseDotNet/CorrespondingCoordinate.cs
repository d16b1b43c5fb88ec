// Stand-in for the CAD host's DentalBaseDotNet.CorrespondingCoordinate, a pair of matching coordinates.
namespace DentalBaseDotNet;

public class CorrespondingCoordinate
{
    public Vec3 FromCoordinate { get; set; }
    public Vec3 ToCoordinate { get; set; }
}
