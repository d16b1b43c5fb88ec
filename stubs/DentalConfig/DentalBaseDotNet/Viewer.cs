// Stand-in for the CAD host's DentalBaseDotNet.Viewer (no rendering: only the viewer's clock and switches).
namespace DentalBaseDotNet;

public class Viewer : IDisposable
{
    public static bool CustomerDisableOutputWriting { get; set; }
    public static bool CustomerOutputEncrypted { get; set; }
    public static bool CustomerDisableOutputWritingScenes { get; set; }
    // The jaw the host's viewer shows, as the host passes it to its construction info export.
    public static object Jaw { get; set; }
    public bool IsDisposed { get; set; }

    // The host's log: written to the trace here.
    public static void LogPrintf(string message) => System.Diagnostics.Trace.WriteLine(message);
    public static void Error(string message) => System.Diagnostics.Trace.WriteLine(message);

    public Matrix4 ViewMatrix { get; set; } = Matrix4.Identity;

    // The view's axes in world space, set by the host's camera.
    public (Vec3 Left, Vec3 Front, Vec3 Up) ViewAxes { get; private set; }
    // Setting the right axis turns the view about its viewing direction.
    public Vec3 ViewAxisRight { get => -ViewAxes.Left; set => ViewAxes = (-value, ViewAxes.Front, ViewAxes.Up); }
    public Vec3 ViewAxisUp => ViewAxes.Up;
    public Vec3 ViewAxisZ => ViewAxes.Front;
    public void SetViewAxes(Vec3 axisX, Vec3 axisY, Vec3 axisZ) => ViewAxes = (axisX, axisY, axisZ);
    public Vec3[] GetViewAxes() => new[] { ViewAxes.Left, ViewAxes.Front, ViewAxes.Up };
    // The matrix from world to screen pixels (set by the host's renderer).
    public Matrix4 ScreenMatrix { get; set; } = Matrix4.Identity;
    // The point the camera looks at and its zoom.
    public Vec3 ViewCenter { get; set; }
    public double ZoomFactor { get; set; } = 1;
    public bool IsInitialized { get; protected set; }
    // Raised for each step an object is moved by a freeform drag (object, relative matrix, object the mouse moved if different).
    public event OnViewerFreeformMovementEventHandler OnViewerFreeformMovement;
    // The colour drawn at a pixel of the view; nothing is drawn here, so none.
    public System.Drawing.Color? GetColorAtScreenPosition(System.Drawing.Point position) => null;
    // The camera animation between two views is the host's renderer; the view is set at once here.
    public void AnimateFrom() { }
    public void AnimateTo(bool wait) { }
    public void AnimateTo(double duration, bool wait) { }

    // No renderer: there is no viewer window to show a context menu in.
    public void ShowContextMenu(ViewerObject viewerObject) { }

    public void EnforceDrawNow() { }

    public void EnforceDrawSoon() { }
    public void EnforceDraw() { }

    // The hits of the objects under the cursor; no cursor moves over the stand-in's view, so none.
    public List<ObjectPartInfo> ObjectsUnderCursor { get; } = new List<ObjectPartInfo>();

    // No renderer: the viewer adds no context menu entries for the object.
    public void CreateContextMenuContent(System.Windows.Forms.ToolStripItemCollection items, ObjectPartInfo objectPartInfo) { }

    // The ray under the mouse; null while the mouse is over no view.
    public Ray MouseRay { get; set; }

    // The viewer the user works in (the host sets it when a viewer takes the input focus).
    public static Viewer ViewerWithInputFocus { get; set; }

    // The objects the ray hits, nearest first. There is no geometry kernel here, so the ray hits nothing.
    public List<ObjectPartInfo> castRay(Ray ray) => new List<ObjectPartInfo>();
    public List<ObjectPartInfo> castRay(Ray ray, bool flag1, bool flag2) => castRay(ray);
    // The hits are the host's ray casting; none here.
    public List<ObjectPartInfo> castRay(Ray ray, bool flag1, bool flag2, bool flag3, double minDistance, double maxDistance) => castRay(ray);

    // The size of the viewer's drawing area in pixels.
    public System.Drawing.Size ClientSize { get; set; }

    // While false the viewer keeps redrawing instead of idling.
    public bool IdleMode { get; set; }

    // The viewer's lamps by index (0 is the headlight); a lamp not yet set is a new, switched-off one.
    private readonly Dictionary<int, (Light light, ViewerLightFlags flags)> lights = new();

    public Light GetLight(int index) => lights.TryGetValue(index, out var entry) ? entry.light : new Light();

    public ViewerLightFlags GetLightFlags(int index) => lights.TryGetValue(index, out var entry) ? entry.flags : ViewerLightFlags.None;

    public void SetLight(int index, Light light, ViewerLightFlags flags) => lights[index] = (light, flags);

    public void SetLight(int index, bool enabled)
    {
        var light = GetLight(index);
        light.Enabled = enabled;
        lights[index] = (light, GetLightFlags(index));
    }

    // Disables the viewer's context menus until disposed.
    public class ContextMenusDisabledLock : IDisposable
    {
        private readonly Viewer viewer;
        private readonly bool wasDisabled;

        public ContextMenusDisabledLock() { }

        public ContextMenusDisabledLock(Viewer viewer)
        {
            this.viewer = viewer;
            if (viewer == null) return;
            wasDisabled = viewer.ContextMenusDisabled;
            viewer.ContextMenusDisabled = true;
        }

        public void Dispose()
        {
            if (viewer != null) viewer.ContextMenusDisabled = wasDisabled;
        }
    }

    public class SuppressDrawLock : IDisposable
    {
        public void Dispose() { }
    }

    public SuppressDrawLock GetSuppressDrawLock() => new SuppressDrawLock();

    public class SuppressUserInputLock : IDisposable
    {
        public void Dispose() { }
    }

    // Disables the viewer's polygon selection until disposed.
    public class PolygonSelectionDisabledLock : IDisposable
    {
        private readonly Viewer viewer;

        public PolygonSelectionDisabledLock(Viewer viewer)
        {
            this.viewer = viewer;
            viewer.PolygonSelectionDisabledCount++;
        }

        public void Dispose() => viewer.PolygonSelectionDisabledCount--;
    }

    public int PolygonSelectionDisabledCount { get; private set; }

    public PolygonSelectionDisabledLock GetPolygonSelectionDisabledLock() => new PolygonSelectionDisabledLock(this);



    public List<ViewerObject> Objects { get; } = new();
    // The objects added to the viewer.
    public List<ViewerObject> ViewerObjects { get; } = new();
    public virtual void AddObject(ViewerObject o) => ViewerObjects.Add(o);
    public FreeformSettings FreeformSettings { get; set; }
    public ViewerMouseButtons FreeformButtons { get; set; }
    public bool ShowFreeformBrushOnMesh { get; set; }
    // The sliders that the mouse wheel moves with Shift or Control held.
    public System.Windows.FrameworkElement MouseWheelShiftSlider { get; set; }
    public System.Windows.FrameworkElement MouseWheelControlSlider { get; set; }
    public Vec3 ViewDirection { get; set; }

    // Scales control point sizes to the viewer (the host's zoom and screen resolution); 1 here.
    public double SuggestedControlPointSizeFactor { get; set; } = 1;

    // The point the camera looks at.
    public Vec3 ViewPosition { get; set; }

    // Raised when the user turns, moves or zooms the view; the host's camera raises it (nothing moves it here).
    public event OnViewerCameraChangedByUserInputEvent OnViewerCameraChangedByUserInput;

    public ViewDefinition ViewDefinition { get; set; }
    public Vec3 RotationCenter { get; private set; }
    public ABox3 ZoomBox { get; private set; }

    public event System.Windows.Forms.MouseEventHandler MouseUp;
    public event System.Windows.Forms.KeyEventHandler OnViewerKeyDown, OnViewerKeyUp;

    public void SetRotationCenter(Vec3 center) => RotationCenter = center;
    public Vec3 GetRotationCenter() => RotationCenter;
    // Set while the user drags an object (freeform).
    public bool FreeformingGoingOn { get; set; }
    public bool IsFreeformingGoingOnRightNow(bool includePreview) => FreeformingGoingOn;
    public void ZoomToBox(ABox3 box) => ZoomBox = box;
    public void ZoomToScene(ABox3 sceneBox) => ZoomToBox(sceneBox);

    // The drawing area on screen; nothing is drawn here, so it stays empty unless a caller sets it.
    public System.Drawing.Rectangle Viewport { get; set; }
    public System.Drawing.Rectangle GetViewport() => Viewport;
    // Millimetres per pixel at a point; without a renderer the scale is 1.
    public double GetZoomFactor(Vec3 position) => 1;
    public void RemoveObject(ViewerObject obj, bool removeFromParent = false)
    {
        Objects.Remove(obj);
        ViewerObjects.Remove(obj);
    }
    // Freeform strokes belong to the host's renderer.
    public void FreeformRestartNow() { }

    public long GetCurrentTimePointInMs() => DateTimeOffset.Now.ToUnixTimeMilliseconds();
    public List<ViewerObject> Markers { get; } = new();

    /// <summary>Adds an arrow marker from one point to another.</summary>
    public ArrowObject AddArrowMarker(Vec3 from, Vec3 to, System.Drawing.Color color)
    {
        var marker = new ArrowObject(this, new LineSegment(from, to)) { Start = from, End = to, MatrixToWorld = Matrix4.Translation(from) };
        Markers.Add(marker);
        return marker;
    }

    public ArrowObject AddArrowMarker(Vec3 from, Vec3 to, System.Drawing.Color color, bool lighting) => AddArrowMarker(from, to, color);

    /// <summary>Adds an arrow marker for debugging (the host draws it on top); the same arrow here.</summary>
    public ArrowObject AddDebugArrow(Vec3 from, Vec3 to, System.Drawing.Color color) => AddArrowMarker(from, to, color);

    /// <summary>Adds a marker object with the box as its bounding box.</summary>
    public ViewerObject AddBoxMarker(OBox3 box, System.Drawing.Color color)
    {
        var marker = new ViewerObject(this) { BoundingBoxO = box };
        Markers.Add(marker);
        return marker;
    }

    /// <summary>Adds a cylinder marker (a disk for height 0) centred at a point, along the normal.</summary>
    public CylinderObject AddCylinderMarker(Vec3 center, double radius, Vec3 normal, double height, System.Drawing.Color color, bool lighting)
    {
        var marker = new CylinderObject(this, center, radius, normal, height / 2, lighting);
        ViewerObjects.Add(marker);
        return marker;
    }

    /// <summary>Adds a sphere marker object at a point.</summary>
    public virtual ViewerObject AddSphereMarker(Vec3 location, double radius, System.Drawing.Color color, bool highlightable = true)
    {
        var marker = new ViewerObject(this) { MatrixToWorld = Matrix4.Translation(location), IsAddedToViewer = highlightable };
        Markers.Add(marker);
        return marker;
    }

    public virtual void Dispose() { }
    public static int CustomerID { get; set; }
    public bool ContextMenusDisabled { get; set; }
    // Set while the viewer's mouse view mode (rotating/panning with the mouse) is on.
    public bool IsMouseViewIsActivated { get; set; }
    // Whether the graphics card runs the host's shaders (null: not known yet).
    public bool? HasShaderSupport { get; set; }
    public bool SuppressUserZoom { get; set; }
    // No renderer: there is no viewer window to show a context menu in.
    public void ShowContextMenu(System.Windows.Forms.ContextMenuStrip menu) { }
    // Raised when the mouse enters or leaves the viewer's window.
    public event EventHandler MouseEnter, MouseLeave;
    public void RaiseMouseEnter() => MouseEnter?.Invoke(this, EventArgs.Empty);
    public void RaiseMouseLeave() => MouseLeave?.Invoke(this, EventArgs.Empty);
    // Without a window of its own the viewer is always on the calling thread.
    public bool InvokeRequired => false;
    public bool RangeImageGPURendererSupported { get; set; }

    // The view (camera) the host's renderer draws: axes, centre, visible size and zoom are held here, nothing is drawn.
    public void SetViewCenter(Vec3 pos) => ViewCenter = pos;
    public double ViewWidth { get; set; }
    public double ViewHeight { get; set; }
    public OBox3 ZoomBoxO { get; protected set; }
    public void ZoomToBox(OBox3 box) => ZoomBoxO = box;
    public bool Enabled { get; set; } = true;
    public bool Visible { get; set; } = true;
    public bool VisualizeSelectedDisabled { get; set; }
    // Whether a context menu request raises the viewer's event instead of showing the menu.
    public static bool ViewerShowContextMenuUseEventHandler { get; set; }

    // The transparency modes of the renderer (order dependent ones from WBOI to peeling).
    public const int modeTransparencyWBOI = 3;
    public const int modeTransparencyPeelingEVR = 6;
    public int TransparencyMode { get; set; }

    // The clip planes of the view by id, whether each is on, and how its intersection line is drawn.
    public Dictionary<int, CPlane> ViewClipPlanes { get; } = new();
    public Dictionary<int, bool> ViewClipPlanesEnabled { get; } = new();
    public Dictionary<int, bool> ViewClipPlaneDrawIntersectionLine { get; } = new();
    public Dictionary<int, double> ViewClipPlaneIntersectionLineWidth { get; } = new();
    public Dictionary<int, System.Drawing.Color> ViewClipPlaneIntersectionLineColor { get; } = new();
    public void set_ViewClipPlanes(int cpID, CPlane cp) => ViewClipPlanes[cpID] = cp;
    public void set_ViewClipPlanesEnabled(int cpID, bool b) => ViewClipPlanesEnabled[cpID] = b;
    public void set_ViewClipPlaneDrawIntersectionLine(int clipPlaneID, bool draw) => ViewClipPlaneDrawIntersectionLine[clipPlaneID] = draw;
    public void set_ViewClipPlaneIntersectionLineWidth(int clipPlaneID, double lineWidth) => ViewClipPlaneIntersectionLineWidth[clipPlaneID] = lineWidth;
    public void set_ViewClipPlaneIntersectionLineColor(int clipPlaneID, System.Drawing.Color color) => ViewClipPlaneIntersectionLineColor[clipPlaneID] = color;

    public ScaleSettings ScaleSettings { get; set; } = new ScaleSettings();

    // Set by the host while the scene is written to a file.
    public bool IsSerializingRightNow { get; set; }
    // Set by the host while the mouse is over this viewer's window or it has the input focus.
    public bool IsMouseDirectlyAboveThisViewerRightNow { get; set; }
    public bool ViewerInputFocus { get; set; }

    // The mouse ray through a screen point; without a renderer there is no camera to cast it, so it is invalid.
    public Ray MouseRayAtMousePositionOnScreen(int x, int y) => new Ray(Vec3.NaN, Vec3.Zero);

    // The view goes back to the default view.
    public void ResetView() => ViewMatrix = Matrix4.Identity;

    public event OnFinishedFrameEvent OnFinishedFrame;
    public event OnViewerDrawingViewChangedEvent OnViewerDrawingViewChanged;
    public event GetContextMenuStripContentEvent OnCreateContextMenu;
    // Asks for the tooth cut view's entries of the viewer's context menu.
    public event GetContextMenuStripContentEvent OnCreateCutViewContextMenu;
    public event OnContextMenuImmediatlyBeforeShowEvent OnContextMenuImmediatlyBeforeShow;
    public event EventHandler BackColorChanged;
    public event EventHandler LostFocus;
    public event ViewerMouseEventHandler OnMouseDownObjectBeforeProcessingObjects, OnMouseUpObjectBeforeProcessingObjects, OnMouseMoveOverObjectBeforeProcessingObjects;
    public event Action<ViewerObject> OnRemoveObject;
    protected void RaiseOnRemoveObject(ViewerObject o) => OnRemoveObject?.Invoke(o);

    // Frees the memory of disposed viewer objects.
    public static void GarbageCollector()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    // Raised when a freeform move of an object starts.
    public event OnViewerFreeformMovementBeginEventHandler OnViewerFreeformMovementBegin;

    // The objects being moved by a freeform drag now.
    public List<ViewerObject> FreeformObjectsCurrentlyActive { get; } = new List<ViewerObject>();

    // Object and mouse events of the viewer window.
    public event ViewerMouseEventHandler OnMouseDownObject, OnMouseMoveOverObject, OnMouseLeaveObject, OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents;
    public event System.Windows.Forms.MouseEventHandler MouseMove, MouseDown;

    // Asked whether mouse events from outside (3D mouse) are blocked for now.
    public event Func<bool> TemporaryExternal3DMouseEventBlockedChecker;

    // Touch screen state of the viewer window; no touch screen here.
    public bool TouchScreenWidgetModeEnabledNow { get; set; }
    public int TouchScreenEnabled { get; set; }
    public bool TouchScreenWM_MOUSEMOVE_IS_TOUCHSCREEN_EVENT() => false;

    // The world size of the touch widget at the location (0: no touch widget).
    public float GetTouchScreenWidgetModeWorldSize(Vec3 location) => 0F;

    // Whether the graphics card can render range images (set by the host's renderer).
    public static bool RangeImageGPURendererSupportedGlobally { get; set; }
    public bool ShowBrushOnMeshes { get; set; }
}
