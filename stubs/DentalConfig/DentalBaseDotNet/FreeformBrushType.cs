// Stand-in for the CAD host's DentalBaseDotNet.FreeformBrushType: what a brush stroke does.
namespace DentalBaseDotNet
{
    public enum FreeformBrushType
    {
        Mark,
        Eraser,
        Artificial
    }
}
