// Stand-in for the CAD host's DentalHelperLib.SceneBackgroundSettingsControl, a tool control on a scene.
namespace DentalHelperLib
{
    public class SceneBackgroundSettingsControl : System.Windows.Controls.UserControl
    {
        public SceneBackgroundSettingsControl(DentalData.Scene scene)
        {
            Scene = scene;
        }

        public DentalData.Scene Scene { get; }
    }
}
