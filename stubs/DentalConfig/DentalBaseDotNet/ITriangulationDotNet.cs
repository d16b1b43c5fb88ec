// Stand-in for the CAD host's DentalBaseDotNet.ITriangulationDotNet.
namespace DentalBaseDotNet;

public interface ITriangulationDotNet
{
}
