// Stand-in for the CAD host's DentalBaseDotNet.ViewerMouseButtons.
namespace DentalBaseDotNet
{
    [Flags]
    public enum ViewerMouseButtons
    {
        None = 0,
        Left = 1
    }
}
