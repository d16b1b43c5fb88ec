// Stand-in for the CAD host's DentalBaseDotNet.MaterialColor, the named colours of viewer objects.
namespace DentalBaseDotNet;

public enum MaterialColor
{
    Yellow
}
