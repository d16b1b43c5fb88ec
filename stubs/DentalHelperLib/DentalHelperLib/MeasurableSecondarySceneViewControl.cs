// Stand-in for the CAD host's DentalHelperLib.MeasurableSecondarySceneViewControl: a secondary scene view whose measuring markers follow the main scene's.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib;

public class MeasurableSecondarySceneViewControl : SecondarySceneViewControl, IMeasurableSecondarySceneView
{
    public MeasurableSecondarySceneViewControl() { }

    public MeasurableSecondarySceneViewControl(Scene primaryScene, Jaw jaw, bool shareRenderContextWithMainScene) : base(primaryScene, jaw, false)
    {
        ShareRenderContextWithMainScene = shareRenderContextWithMainScene;
    }

    public bool ShareRenderContextWithMainScene { get; }

    // The WPF element that shows the view.
    public virtual System.Windows.FrameworkElement WpfControl => SceneContainer;

    // Called after the main scene's markers were created anew.
    public virtual void PostMarkerUpdate(List<ViewerObject> markers) { }

    // The main scene's markers changed: they are handed to PostMarkerUpdate.
    public void OnSpaceRulerMarkerUpdateNeeded() => PostMarkerUpdate(ScenePrimary?.Markers.ToList());

    public event EventHandler SpaceRulerMarkerUpdateNeeded;

    // Asks the space ruler to refresh its markers.
    public void RaiseSpaceRulerMarkerUpdateNeeded() => SpaceRulerMarkerUpdateNeeded?.Invoke(this, EventArgs.Empty);

    // The secondary scene shows the main scene's objects where they are.
    public virtual Vec3 GetSecondaryCoordinate(Vec3 primary) => primary;

    public virtual void MakeScreenshot(ScreenshotsSettings settings = null)
    {
        SceneSecondary.GenerateScreenshotPersistent(Jaw, settings, true);
    }
}
