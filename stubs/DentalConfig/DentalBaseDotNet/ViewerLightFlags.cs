// Stand-in for the CAD host's DentalBaseDotNet.ViewerLightFlags: the role of a viewer lamp (members are added as callers come into the build).
namespace DentalBaseDotNet
{
    [Flags]
    public enum ViewerLightFlags
    {
        None = 0,
        PrimaryLight = 1,
    }
}
