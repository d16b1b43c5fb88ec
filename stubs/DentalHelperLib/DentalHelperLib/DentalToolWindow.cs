// Stand-in for the CAD host's DentalHelperLib.DentalToolWindow: a tool window over the main window showing one control.
using DentalData;

namespace DentalHelperLib
{
    public class DentalToolWindow : System.Windows.Window
    {
        public DentalToolWindow(System.Windows.Window owner, Scene scene, System.Windows.UIElement content, string title, string positionKey = null, bool rememberPosition = false)
        {
            Owner = owner;
            Scene = scene;
            Content = content;
            Title = title;
        }

        public Scene Scene { get; }

        public bool DisableCloseButton { get; set; }
    }
}
