// Stand-in for the CAD host's DentalBaseDotNet.MouseButtonsDCM: the viewer's mouse button names.
namespace DentalBaseDotNet
{
    public static class MouseButtonsDCM
    {
        public const System.Windows.Forms.MouseButtons MB_Left = System.Windows.Forms.MouseButtons.Left;
    }
}
