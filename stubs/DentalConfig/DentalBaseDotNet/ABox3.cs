// Stand-in for the CAD host's DentalBaseDotNet.ABox3.
namespace DentalBaseDotNet;

public class ABox3
{
}
