// Stand-in for the CAD host's DentalBaseDotNet.OBox3.
namespace DentalBaseDotNet;

public class OBox3
{
}
