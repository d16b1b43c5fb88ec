// Stand-in for the CAD host's DentalBaseDotNet.ToothBow.
namespace DentalBaseDotNet;

public class ToothBow
{
}
