// Stand-in for the CAD host's DentalBaseDotNet.CorrespondingCoordinate.
namespace DentalBaseDotNet;

public class CorrespondingCoordinate
{
}
