// Stand-in for the CAD host's DentalHelperLib.MouseRect: a rectangle the user picks parts with.
namespace DentalHelperLib
{
    public class MouseRect
    {
    }
}
