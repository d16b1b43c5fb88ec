// Stand-in for the CAD host's DentalHelperLib.DentalRenderEffectControl, a tool control on a scene.
namespace DentalHelperLib
{
    public class DentalRenderEffectControl : System.Windows.Controls.UserControl
    {
        public DentalRenderEffectControl(DentalData.Scene scene)
        {
            Scene = scene;
        }

        public DentalData.Scene Scene { get; }
    }
}
