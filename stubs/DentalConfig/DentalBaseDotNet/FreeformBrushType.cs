// Stand-in for the CAD host's DentalBaseDotNet.FreeformBrushType.
namespace DentalBaseDotNet
{
    public enum FreeformBrushType
    {
        Standard,
        Artificial
    }
}
