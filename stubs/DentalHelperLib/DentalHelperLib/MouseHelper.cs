// Stand-in for the CAD host's DentalHelperLib.MouseHelper: the state of the mouse buttons.
namespace DentalHelperLib
{
    public static class MouseHelper
    {
        // True when the given button, and no other, is held down.
        public static bool IsMouseButtonPressedExclusively(System.Windows.Forms.MouseButtons button)
        {
            return System.Windows.Forms.Control.MouseButtons == button;
        }
    }
}
