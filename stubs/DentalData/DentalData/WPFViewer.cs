// Stand-in for the CAD host's DentalData.WPFViewer, the WPF element that shows a scene (no renderer here: it holds the scene).
namespace DentalData;

public class WPFViewer : System.Windows.Controls.UserControl
{
    public Scene Scene { get; private set; }
    // The window handle the host's Direct3D renderer draws into; held, nothing is drawn.
    public IntPtr Handle { get; private set; }
    public void SetHandle(IntPtr handle) => Handle = handle;
    public void Initialize() { }

    public void SetScene(Scene scene, bool createDefaultCamera)
    {
        Scene = scene;
    }
}
