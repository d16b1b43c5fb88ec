// Stand-in for the CAD host's DentalBaseDotNet.ViewerObjectConstants: names of viewer object markers.
namespace DentalBaseDotNet;

public static class ViewerObjectConstants
{
    public const string PartsShape = "PartsShape";
}
