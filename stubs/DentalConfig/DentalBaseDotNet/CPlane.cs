// Stand-in for the CAD host's DentalBaseDotNet.CPlane.
namespace DentalBaseDotNet;

public class CPlane
{
}
