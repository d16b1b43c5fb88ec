// Stand-in for the CAD host's DentalHelperLib.SecondarySceneViewControl: a second viewer that shows copies of the primary scene's objects.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib;

public class SecondarySceneViewControl : IDisposable
{
    private readonly Dictionary<ViewerObject, ViewerObject> secondaryOfPrimary = new();

    // The form the XAML creates; InitializeSceneViewControl gives it its primary scene.
    public SecondarySceneViewControl()
    {
        var viewer = new WPFViewer();
        viewer.SetScene(SceneSecondary, true);
        SceneContainer = viewer;
    }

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

    public Scene ScenePrimary { get; private set; }
    public Scene SceneSecondary { get; } = new Scene();
    public Jaw Jaw { get; private set; }
    // The secondary scene's own jaw, holding the copies of the primary jaw's parts.
    public Jaw JawSecondary { get; } = new Jaw();

    public void RemoveObject(ViewerObject secondaryObject)
    {
        SceneSecondary.RemoveObject(secondaryObject);
        foreach (var primary in secondaryOfPrimary.Where(kv => kv.Value == secondaryObject).Select(kv => kv.Key).ToList())
            secondaryOfPrimary.Remove(primary);
    }

    // Copies the primary jaw's parts assigned to this view into the secondary jaw (the host's sync; no mesh copy here).
    public void SynchronizePrimaryJawToSecondaryJawWithAllAssignedParts(IEnumerable<ToothPart> parts)
    {
    }
    public bool UseD3D { get; }
    public System.Windows.FrameworkElement SceneContainer { get; }
    public string DisplayTitle { get; private set; }
    public void SetDisplayTitle(string title) => DisplayTitle = title;

    public bool UseExternalAllocation { get; private set; }

    public void InitializeSceneViewControl(Scene scene, Jaw jaw, bool useExternalAllocation)
    {
        ScenePrimary = scene;
        Jaw = jaw;
        UseExternalAllocation = useExternalAllocation;
    }

    // The form with the view's display options (the host's renderer options; kept as given).
    public void InitializeSceneViewControl(Scene scene, Jaw jaw, bool useExternalAllocation, bool allowInteraction, int viewIndex, bool synchronizeView)
    {
        InitializeSceneViewControl(scene, jaw, useExternalAllocation);
    }

    // Shows a copy of the primary object in the secondary scene and returns the copy.
    public ViewerObject AddObject(ViewerObject primary)
    {
        var secondary = new ViewerObject(SceneSecondary);
        secondary.CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(primary);
        secondaryOfPrimary[primary] = secondary;
        return secondary;
    }

    public void AddObjectManualCreatedSecondary(ViewerObject primary, ViewerObject secondary) => secondaryOfPrimary[primary] = secondary;

    public ViewerObject GetSecondary(ViewerObject primaryObject) => primaryObject == null ? null : secondaryOfPrimary.GetValueOrDefault(primaryObject);

    // The primary objects that have a copy in the secondary scene.
    public IEnumerable<ViewerObject> PrimaryViewObjects => secondaryOfPrimary.Keys;

    // Drops the copy of a primary object.
    public void RemovePrimary(ViewerObject primary) => secondaryOfPrimary.Remove(primary);

    public ViewerObject GetPrimary(ViewerObject secondaryObject) => secondaryOfPrimary.FirstOrDefault(p => p.Value == secondaryObject).Key;

    public void Dispose()
    {
        secondaryOfPrimary.Clear();
        SceneSecondary.Dispose();
    }
}
