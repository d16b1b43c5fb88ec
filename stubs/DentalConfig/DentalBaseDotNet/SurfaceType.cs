// Stand-in for the CAD host's DentalBaseDotNet.SurfaceType: the label a mesh surface carries.
namespace DentalBaseDotNet
{
    public enum SurfaceType
    {
        Dynamic,
        Unknown,
        OtherPrepOrTransferCoping,
        MilledOrPressedBarSurface,
        BarBridgeSurface,
        Occlusal,
        CrownInsertion,
        MillAbutmentPreie,
        LinvestSplintType2,
        Error,
        Inner,
    }
}
