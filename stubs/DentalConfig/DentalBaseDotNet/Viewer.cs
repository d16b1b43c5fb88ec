// Stand-in for the CAD host's DentalBaseDotNet.Viewer.
namespace DentalBaseDotNet;

public class Viewer
{
}
