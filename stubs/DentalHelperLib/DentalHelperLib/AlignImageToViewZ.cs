// Stand-in for the CAD host's DentalHelperLib.AlignImageToViewZ: where an image aligned to the view is placed in depth.
namespace DentalHelperLib
{
    public enum AlignImageToViewZ
    {
        Keep,
        InfrontOfVisible,
        BehindVisible
    }
}
