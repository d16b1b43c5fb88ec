// Stand-in for the CAD host's ChangeImplantTypeControl: the tool window that changes the implant type of the planned teeth.
using DentalData;

namespace DentalHelperLib
{
    public class ChangeImplantTypeControl : System.Windows.Controls.UserControl
    {
        public ChangeImplantTypeControl(Jaw jaw, Scene scene, List<Tooth> teeth)
        {
            Jaw = jaw;
            Scene = scene;
            Teeth = teeth;
        }

        public Jaw Jaw { get; }

        public Scene Scene { get; }

        public List<Tooth> Teeth { get; }

        // The tooth the window shows first.
        public Tooth CurrentTooth { get; set; }
    }
}
