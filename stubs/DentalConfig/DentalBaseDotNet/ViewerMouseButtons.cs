// Stand-in for the CAD host's DentalBaseDotNet.ViewerMouseButtons: the mouse buttons a viewer action reacts to.
namespace DentalBaseDotNet
{
    [Flags]
    public enum ViewerMouseButtons
    {
        NONE = 0,
        LEFT = 1,
        RIGHT = 2,
        MIDDLE = 4,
        Left = LEFT,
        LeftButton = LEFT,
        ButtonLeft = LEFT,
        ButtonNothing = NONE,
        Right = RIGHT,
        None = NONE
    }
}
