// Stand-in for the CAD host's DentalData.Scene: the viewer scene of a jaw and its objects (no rendering).
using DentalBaseDotNet;
using DentalConfig;

namespace DentalData;

public class Scene : Viewer, IScene, IDisposable
{
    public List<Jaw> Jaws { get; } = new();

    // The product the scene is made with (written to its scene file).
    public string ProductName { get; set; }

    // Raised when an object of the scene is shown or hidden (the object and its new visibility).
    public event Action<ViewerObject, bool> OnVisibilityOfObjectChanged;

    // Whether the host has put the scene's viewer to rest.
    public bool ViewerHibernation { get; set; }

    /// <summary>The first jaw of the scene; setting it puts that jaw first.</summary>
    public Jaw Jaw
    {
        get => Jaws.FirstOrDefault();
        set
        {
            Jaws.Remove(value);
            Jaws.Insert(0, value);
        }
    }

    public Scene() => FreeformSettings = FreeformSettings.GetDefaultSettings();

    // The host's viewer takes the keyboard focus; there is no viewer here.
    public void Focus() { }

    public bool ShowBrushOnMeshes { get; set; }
    public float BrushClipValue { get; set; }
    public System.Drawing.Color[] FreeformBrushColors { get; private set; }

    public void ShowFreeformBrushOnMesh_SetBrushColors(System.Drawing.Color erase, params System.Drawing.Color[] brush)
        => FreeformBrushColors = new[] { erase }.Concat(brush).ToArray();

    public event System.Windows.Forms.MouseEventHandler MouseDoubleClick;
    // Raised when the user touches the viewer's screen.
    public event EventHandler OnTouchScreenInput;
    public event System.Windows.Forms.MouseEventHandler MouseMove;
    public event ViewerMouseEventHandler OnMouseDownObject, OnMouseUpObject, OnMouseMoveOverObject, OnMouseLeaveObject;
    // The slider that shift + mouse wheel moves.
    public new System.Windows.Controls.UserControl MouseWheelShiftSlider { get; set; }
    public new OBox3 ZoomBox { get => ZoomBoxO; private set => ZoomBoxO = value; }

    // No cursor moves over the stand-in's view, so no object is under it.
    public ObjectPartInfo FindObjectUnderCursor(ViewerObject obj) => null;
    // The index of the object's part under the cursor, -1 when it is not under the cursor (no picking here).
    public int IsObjectUnderCursor(ViewerObject obj) => -1;
    public event System.Windows.Forms.MouseEventHandler MouseWheel;
    public (TouchScreenButtonActivationStates First, TouchScreenButtonActivationStates Second) TouchScreenButtonStates { get; private set; }
    public void SetTouchScreenButtonActivationStates(TouchScreenButtonActivationStates first, TouchScreenButtonActivationStates second) => TouchScreenButtonStates = (first, second);
    // Set while the touch screen button description follows the freeform settings.
    public bool SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically { get; set; }
    // The stand-in holds no touch screen button description, so there is nothing to clear.
    public void ClearTouchScreenButtonDescription(bool update) { }
    // The default view the host returns to: looking from 'from' towards 'eye' with 'up' upwards.
    public (Vec3 Eye, Vec3 Up, Vec3 From) DefaultViewAxes { get; private set; }
    public void SetDefaultViewByAxes(Vec3 eye, Vec3 up, Vec3 from) => DefaultViewAxes = (eye, up, from);
    // The default view given as an angle around the jaw.
    public double DefaultViewAngle { get; private set; }
    public void SetDefaultViewByAngleValue(double angle, bool zoomToFullScene) => DefaultViewAngle = angle;

    public void SetDefaultViewByAngleValue(double angle, bool zoomToFullScene, bool forceZoom, bool forceRotation, double? elevation = null) => DefaultViewAngle = angle;

    public void SetDefaultViewByAngleValue(double angle) => DefaultViewAngle = angle;

    public bool VisualizeSelectedIsUsingFreeformAllowedColor { get; set; }

    public bool VisualizeSelectedDisabled { get; set; }
    // With the host's animation, zoom and up/down angle; only the angle is kept here.
    public void SetDefaultViewByAngleValue(double angle, bool zoomToFullScene, bool animate, bool keepZoom, double upDownAngle, Vec3? rotationCenter) => DefaultViewAngle = angle;
    public void SetRotationCenter(Vec3 location, bool synchronizeViews = false) => base.SetRotationCenter(location);
    public void ZoomToBox(ABox3 box) => ZoomBox = new OBox3(box);
    public void ZoomOutUntilFullyVisible(OBox3 box) => ZoomBox = box;
    // The box around all objects of the scene (set by the host's renderer).
    public ABox3 SceneBox { get; set; }
    // The width of the view frustum at the view centre (set by the host's camera).
    public float ViewFrustumWidth { get; set; }
    public float GetViewFrustumWidth() => ViewFrustumWidth;
    public event EventHandler Resize;
    public ScaleSettings ScaleSettings { get; set; }
    // The artificial lip is an effect of the host's smile design shader; the stand-in only keeps the switch.
    public bool ArtificialLipSubtracted { get; private set; }
    public void SubtractArtificialLip() => ArtificialLipSubtracted = true;
    public void ReStoreArtificialLip() => ArtificialLipSubtracted = false;

    public event Action<ViewerObject> OnAddObject;
    public event Action<Viewer> OnBeginFrame;

    // The mouse position in the view's pixels.
    public System.Drawing.Point MousePositionInScreenCoordinates { get; set; }
    public System.Drawing.Point GetMousePositionInScreenCoordinates() => MousePositionInScreenCoordinates;
    // The hits under the cursor are the host's ray cast; no cursor moves over the stand-in's view, so the list stays as it is.
    public void UpdateObjectsUnderMouseCursor(bool force) { }
    public int ObjectsUnderCursorCount => ObjectsUnderCursor.Count;
    public bool ContextMenuDisabledForNextMouseUpEvent { get; set; }
    public void SetContextMenuDisabledForNextMouseUpEvent() => ContextMenuDisabledForNextMouseUpEvent = true;

    public override void AddObject(ViewerObject o)
    {
        base.AddObject(o);
        OnAddObject?.Invoke(o);
    }
    public void RemoveObject(ViewerObject o, bool dispose = false)
    {
        ViewerObjects.Remove(o);
        RaiseOnRemoveObject(o);
        if (dispose) o.Dispose();
    }

    /// <summary>Adds a sphere marker object at a point.</summary>
    public override SphereObject AddSphereMarker(Vec3 location, double radius, System.Drawing.Color color, bool highlightable = true)
    {
        var marker = new SphereObject(this) { MatrixToWorld = Matrix4.Translation(location), IsAddedToViewer = highlightable };
        AddObject(marker);
        return marker;
    }

    public Viewer.SuppressDrawLock GetSuppressDrawLock() => new Viewer.SuppressDrawLock();
    public Viewer.ContextMenusDisabledLock GetContextMenusDisabledLock() => new Viewer.ContextMenusDisabledLock();

    // Window settings of the scene's viewer control; held, nothing is drawn.
    public System.Drawing.Color BackColor { get; set; }
    // Kept as an int, so that loading Scene needs no Windows Forms assembly (tests run without it).
    private int borderStyle;
    public System.Windows.Forms.BorderStyle BorderStyle
    {
        get => (System.Windows.Forms.BorderStyle)borderStyle;
        set => borderStyle = (int)value;
    }
    public System.Drawing.Color BrushColorOnMeshes { get; set; }
    public int Input3DMouseEnabled { get; set; }
    public int TouchPadEnabled { get; set; }
    public string Name { get; set; }
    public bool ViewRotationByUserDisabled { get; set; }
    public bool IsSingleObjectModeViewer { get; set; }
    public event EventHandler MouseEnter;

    public void Initialize()
    {
        IsInitialized = true;
        OnViewerInitializationStateChanged?.Invoke(this, OnViewerInitializationState.Initialized);
    }

    public event OnViewerInitializationStateChangedHandler OnViewerInitializationStateChanged;
    public event System.Windows.Forms.InvalidateEventHandler Invalidated;
    public bool ShowAxes { get; set; } = true;
    // Raised when the mouse leaves the scene's window.
    public event EventHandler Leave;
    public event EventHandler SizeChanged;

    // The camera is the host's: these only say which view the host should set up.
    public bool ZoomedToFullScene { get; private set; }
    public void ZoomToFullScene(bool keepViewAxes = false) => ZoomedToFullScene = true;
    public bool ViewRotationPivotIsSceneCenter { get; private set; }
    public void ViewRotationPivotSetToSceneCenter() => ViewRotationPivotIsSceneCenter = true;
    // Ray accelerators and redraws belong to the renderer.
    public void InitMeshAcceleratorsForRays() { }
    public void Refresh() { }
    public Viewer.SuppressUserInputLock GetSuppressUserInputLock() => new Viewer.SuppressUserInputLock();

    // Nothing is rendered here, so the screenshot holds no image.
    public ScreenshotItemInformation GenerateScreenshotPersistent(Jaw jaw, ScreenshotsSettings settings, bool persistent) => new ScreenshotItemInformation();
    public void EnforceDrawNow() { }

    // The host sets up the renderer of the scene; nothing is drawn here.
    public void ConfigureScene() { }
    public Viewer Viewer => this;
    public event System.Windows.Forms.MouseEventHandler MouseDown;
    public event System.Windows.Forms.MouseEventHandler MouseUp;
    public event System.Windows.Forms.MouseEventHandler MouseClick;
    // Raised when the user closes a selection polygon, and while the polygon is drawn.
    public event PolygonSelectionModeDoneEventHandler OnPolygonSelectionModeDone;
    public event PolygonSelectionModeDoneEventHandler OnPolygonSelectionPolygonDrawingChanged;
    // The polygon selection's accelerators belong to the renderer.
    public void PolygonSelectonPrepareAcceleration() { }
    public event GetContextMenuStripContentEvent GetContextMenuStripContent;

    // Raised when the scene's context menu has opened.
    public event EventHandler OnContextMenuShown;

    // The freeform brush settings go back to their defaults.
    public void FreeformSettingsResetAll() => FreeformSettings = FreeformSettings.GetDefaultSettings();

    public void EnforceDrawLater() { }
    public void ZoomToObjects(IEnumerable<ViewerObject> objects) { }
    // The host redraws; here the request is only announced.
    public void Invalidate() => Invalidated?.Invoke(this, new System.Windows.Forms.InvalidateEventArgs(System.Drawing.Rectangle.Empty));
    public ViewerCamera Camera { get; } = new();
    public void CustomViewsTransformByMatrix(Matrix4 matrix) { }
    public override void Dispose() => ViewerObjects.Clear();
    // Raised with the changed object, or with the scene when every object's visibility group may have changed.
    public event EventHandler OnVisibilityGroupNameChanged;
    public void RaiseVisibilityGroupNameChanged(object sender) => OnVisibilityGroupNameChanged?.Invoke(sender, EventArgs.Empty);
    public TextObject AddTextMarker(Vec3 location, string text, double size, System.Drawing.Color color)
    {
        var marker = new TextObject(this) { Name = text, MatrixToWorld = Matrix4.Translation(location), IsAddedToViewer = true };
        AddObject(marker);
        return marker;
    }

    public CylinderObject AddCylinderMarker(Vec3 center, double radius, Vec3 direction, double height, System.Drawing.Color color)
    {
        var marker = new CylinderObject(this) { MatrixToWorld = Matrix4.Translation(center), IsAddedToViewer = true };
        AddObject(marker);
        return marker;
    }

    // The folders offered as places in the file dialogs (the last ones used).
    public static List<string> LastKnownCustomPlaceDirs { get; } = new();

    // The view animation: the host's renderer animates, so there is nothing to stop or finish here.
    public void AnimateStop()
    {
    }

    public void AnimateFinishNow()
    {
    }

    // The axes of a view matrix: its X, Y and Z directions.
    public Vec3[] GetViewAxesForViewMatrix(Matrix4 viewMatrix) => new[] { viewMatrix.MultDirMatrix(Vec3.AxisX), viewMatrix.MultDirMatrix(Vec3.AxisY), viewMatrix.MultDirMatrix(Vec3.AxisZ) };

    // Asks for mesh files; null when the dialog is cancelled.
    public static List<string> GetMeshFilenamesFromDialog(string title, bool multiselect, bool addCustomPlaces, string initialDirectory, string filter)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog { Title = title, Multiselect = multiselect, Filter = filter ?? string.Empty };
        if (initialDirectory != null)
            dialog.InitialDirectory = initialDirectory;
        return dialog.ShowDialog() == true ? dialog.FileNames.ToList() : null;
    }

    // A 2D image part for an image file (the host's image kernel reads the pixels).
    public Image2DPart LoadImage2DByFilename(string filename, ToothPartType partType) => new Image2DPart(partType, this) { FileName = filename };

    // A part of the given type for each mesh file (the host's mesh kernel reads the meshes).
    public Task<List<ToothPart>> LoadToothPartsByFileNamesAsync(string title, ToothPartType partType, string[] filenames, bool useParallelFor, DentalConfig.AsyncAwaitHelperBase awaitHelperToUse)
        => Task.FromResult(filenames.Select(f => new ToothPart(partType, this) { FileName = f }).ToList());

    // Cuts the pieces inside the clicked polygon out of the objects; the host's mesh kernel cuts, so nothing is cut here.
    public Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> objects, List<PolygonSelectionClick> clicks, bool keepInside, int textureCoordIndex, bool a, bool b, bool c, bool d, Vec3 direction, Vec3 directionDown)
        => new Dictionary<ViewerObject, List<ViewerObject>>();

    public BackgroundGradient BackgroundGradient { get; set; } = new BackgroundGradient();

    // Removes every object from the scene.
    public void ClearScene()
    {
        foreach (var o in ViewerObjects.ToList())
            RemoveObject(o);
    }

    // An offset the mouse or touch ray is moved by while a point is dragged.
    public Vec3 AdditionalMouseOrTouchRayDisplacement { get; set; }
    // Touch screen widget mode: no touch screen here, so it is off.
    public bool TouchScreenWidgetModeEnabledNow { get; set; }
    public int TouchScreenWidgetMode { get; set; }
    public double TouchScreenWidgetModePixelSize { get; set; }
    public int TouchScreenFingersOnScreenCountRightNow { get; set; }
    // The world size of the touch widget at a point; 0 while the mode is off.
    public double GetTouchScreenWidgetModeWorldSize(Vec3 position) => TouchScreenWidgetModeEnabledNow ? TouchScreenWidgetModePixelSize : 0;
    public Dictionary<int, CPlane> ViewClipPlanes { get; } = new();
    public void set_ViewClipPlanes(int index, CPlane plane) => ViewClipPlanes[index] = plane;

    // The dental models of the teeth and the margins the scene exports.
    public Dictionary<Tooth, DentalModelBase> DentalModels { get; } = new();
    public DentalModelBase GetDentalModelOrNull(Tooth tooth) => tooth != null && DentalModels.TryGetValue(tooth, out var model) ? model : null;
    public DentalModelBase GetDentalModelData(Tooth tooth) => GetDentalModelOrNull(tooth);
    public List<PreparationMarginExport> PreparationMargins { get; } = new();
    public Guid SceneIdentifier { get; set; } = Guid.NewGuid();

    // Turns the view to the default angle; the flags and the extra angle are the host's animation and zoom options.
    public void SetDefaultViewByAngleValue(double angle, bool zoomToFullScene, bool animate, bool keepZoom, double additionalAngle) => DefaultViewAngle = angle;

    public void SetDefaultViewByAxes(Vec3 eye, Vec3 up, Vec3 from, bool zoomToFullScene) => DefaultViewAxes = (eye, up, from);

    // Whether pictures drawn from the scene get a transparent background.
    public bool DrawToImageEnforceClearColorAlphaToZero { get; set; }
    public bool AllowDrop { get; set; }
    public event System.Windows.Forms.DragEventHandler DragEnter, DragOver, DragDrop;

    // Raised when the mouse enters an object of the scene.
    public event ViewerMouseEventHandler OnMouseEnterObject;
    // The host's freeforming ignores the mouse until the button is released; nothing freeforms here.
    public void FreeformSetIgnoreEventsUntilNextMouseUp()
    {
    }

    // The data of the case shown in the scene (held).
    public object DataContext { get; set; }
}
