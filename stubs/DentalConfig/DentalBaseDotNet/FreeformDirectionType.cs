// Stand-in for the CAD host's DentalBaseDotNet.FreeformDirectionType: the direction a freeform stroke moves vertices in.
namespace DentalBaseDotNet
{
    public enum FreeformDirectionType
    {
        SurfaceNormal,
        NoRestriction,
        Incremental,
        Direct,
        Any,
        Axial,
        AxialOnlyUpperLower,
        OnlyUpperLower,
        PrincipalAxis,
        None,
        FixedAxis,
        FreeSpace_Default,
    }
}
