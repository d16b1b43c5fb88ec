// Stand-in for the CAD host's DentalHelperLib.SecondarySceneViewControl: a second viewer that shows copies of the primary scene's objects.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib;

public class SecondarySceneViewControl : IDisposable
{
    private readonly Dictionary<ViewerObject, ViewerObject> secondaryOfPrimary = new();

    public SecondarySceneViewControl(Scene scene, Jaw jaw, bool useD3D)
    {
        ScenePrimary = scene;
        Jaw = jaw;
        UseD3D = useD3D;
        var viewer = new WPFViewer();
        viewer.SetScene(SceneSecondary, true);
        SceneContainer = viewer;
    }

    // A second viewer beside the given scene, for its jaw.
    public SecondarySceneViewControl(Scene scene) : this(scene, scene?.Jaw, false)
    {
    }

    // The window the viewer is shown in.
    public System.Windows.FrameworkElement WpfControl { get; set; }

    public Scene ScenePrimary { get; }
    public Scene SceneSecondary { get; } = new Scene();
    public Jaw Jaw { get; }
    public bool UseD3D { get; }
    public System.Windows.FrameworkElement SceneContainer { get; }

    public void AddObjectManualCreatedSecondary(ViewerObject primary, ViewerObject secondary) => secondaryOfPrimary[primary] = secondary;

    public ViewerObject GetSecondary(ViewerObject primary) => secondaryOfPrimary.GetValueOrDefault(primary);

    public ViewerObject GetPrimary(ViewerObject secondary) => secondaryOfPrimary.FirstOrDefault(p => p.Value == secondary).Key;

    public void Dispose()
    {
        secondaryOfPrimary.Clear();
        SceneSecondary.Dispose();
    }
}
