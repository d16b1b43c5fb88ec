// Stand-in for the CAD host's DentalHelperLib.ViewClipPlaneSelector, a tool control on a scene.
namespace DentalHelperLib
{
    public class ViewClipPlaneSelector : System.Windows.Controls.UserControl
    {
        public ViewClipPlaneSelector(DentalData.Scene scene)
        {
            Scene = scene;
        }

        public DentalData.Scene Scene { get; }
    }
}
