/*
 * Hosts a floating cut view of the jaw next to a main 3D scene. A rectangle with a corner marker,
 * wrapped in an edit interface, sits in the main scene and marks where the cut is taken. The
 * constructor only stores the delegate and the size. The real setup runs in the Loaded handler: it
 * reads colors, builds the rectangle and edit interface, adds the cut view, places the cut, starts
 * a one-second timer and finally subscribes to events. RegisterEvents and UnregisterEvents form a
 * pair used by both setup and the temporary-disable path, which tears the view down and rebuilds
 * it. The auto-orientation buttons set a shared mode that changes the edit interface's controls
 * and triggers a view update.
 */
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalProcessors;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DentalGUIHelper;
using DentalHelperLib;
using DentalPostProcessor;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using DentalData.Documentation.Messages;
using Application = System.Windows.Application;
using Color = System.Drawing.Color;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using System.Resources;
using System.Windows.Controls.Primitives;

namespace DentalProcessorControls
{
    /// <summary>
    /// This control is a window like control that displays a cut view of the neighboring teeth relative to the mail scene.
    /// <para/>It offers the option of fine adjusting the displacement and rotation of the cut window.
    /// <para />
    /// Main Interactions with the main scene:
    /// - Main view occlusion is updated from Cut window for all occlusion opacity modes
    /// - Mouse interaction on the main view leads to jaw movement and adaption of the cut view to remain centered on the point of the click
    /// </summary>


    public partial class ToothCutView : System.Windows.Controls.UserControl, IDisposable, ToothCutViewController
    {
        #region Constants
        public const System.Windows.Visibility PrototypeControlVisibility = System.Windows.Visibility.Collapsed;

        /// <summary>
        /// Tick interval in milliseconds for _materialUpdateTimer. The Loaded handler passes it as
        /// the milliseconds argument of TimeSpan, so 1000 gives one tick per second.
        /// </summary>
        private const int _updateTimerInterval = 1000;
        private const double _rectSize = 10d;
        private const double minCutViewWidth = 0.03;
        private const double maxCutViewWidth = 100d;
        #endregion

        #region Class attributes
        private CutViewControl cutViewControl;
        private List<IDisposable> toDisposeInMainViewer = new List<IDisposable>();

        /// <summary>
        /// Current auto-orientation mode, shared by the four radio handlers below and read by
        /// ConfigureEditInterfaceFromOrientationMode; it starts as None.
        /// </summary>
        private AutoOrientationMode autoOrientationMode = AutoOrientationMode.None;

        public int xOffset;
        public int yOffset = -25;
        #endregion

        #region Debug
        private static bool DebugMode=false;
        #endregion

        #region Performance / Quick Measure
        private QuickMeasureHelper _quickMeasureHelper;
        #endregion

        #region Members
        Vec3 _bowUp;
        double _lastBowParam = 0.5;

        CutViewControl _cutView;
        DentalBaseDotNet.Viewer.ContextMenusDisabledLock _cutViewContextMenuDisabledLock;

        // Displayed object for cut overview
        DentalBaseDotNet.RectangleObject _clickRectangle;
        /// <summary>
        /// Front and back color sets for the cut rectangle, which UpdateCutFrontBackColor swaps
        /// between. In the Loaded handler each backside color is looked up with the matching front
        /// color passed as the second argument.
        /// </summary>
        Color _cutColor, _cutCornerMarkerColor, _cutBorderColor, _cutBorderHighlightColor, _cutColorBackside, _cutCornerMarkerColorBackside, _cutBorderColorBackside, _cutBorderHighlightColorBackside;
        CutViewRectangleObject _cutRectangle;
        ViewerObject _orientationMarker;
        ViewerObject _secondaryOrientationMarker;

        Color _occlusalRotationAxisColor = DentalData.Config.ColorParams.GetColor("ToothCutViewOcclusalRotationColor");
        CutViewEditInterface _alignmentEditInterface;        // Encapsulate direct manipulation handling
        Tuple<int, int> _clipPlaneIds = new Tuple<int, int>(0, 1); // These should be according to Cut

        SplineCurveDrawingInterface _toothBow = null;
        DispatcherTimer _bowUpdateTimer;
        DispatcherTimer _materialUpdateTimer;
        private bool _disposed = false;
        private List<Tooth> _teethWithPosition;
        private bool _clipCapDrawingEnabled = false;
        private bool _clippedMeshDrawingEnabled;
        private bool _intersectionLineDrawingEnabled = false;

        private SphereObject[] _clickMarkers = new SphereObject[2]; //These are used to display the last mouse click for disambiguation of which views are saved to a cutViewState
        Matrix4 _alignmentEditInterfaceMatrixBackup;

        private bool _commitTwoPointDefinition = false;

        private ConcurrentDictionary<ViewerObject, ViewerObject> _mainViewIntersectionCurveObjects = new ConcurrentDictionary<ViewerObject, ViewerObject>();

        private CylinderObject _mouseHintPrimary, _mouseHintSecondary;
        private ToothCutViewSettings _toothCutViewSettings;
        private bool _isTemporaryDisabled;
        private DentalBaseDotNet.Viewer.SuppressDrawLock _cutViewDrawLock = null;
        private DentalBaseDotNet.Viewer.SuppressUserInputLock _cutViewInputLock = null;

        #endregion
        #region Delegates
        /// <summary>
        /// This delegate can be used if the settings window is embedded in the view.
        /// </summary>
        public delegate void ToggleSettingsWindowDelegate(bool? buttonState);
        /// <summary>
        /// This delegate can be used to change what viewer objects are added and how they are processed before being added
        /// </summary>
        /// <param name="viewerObject"></param>
        /// <returns></returns>
        public delegate bool ViewerObjectsToAddFilterDelegate(ViewerObject viewerObject);

        private ToggleSettingsWindowDelegate _toggleSettingsWindow;
        #endregion

        [DllImport("User32", EntryPoint = "SetWindowPos")]
        private static extern IntPtr SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint wCmd);

        #region Settings
        MouseButtons mouseButtonToUseForPositioning = DentalData.Config.ApplicationSettings.ShowHideObjectsWithMouseButtonClicksUseMiddle ? MouseButtons.Right : MouseButtons.Middle;
        #endregion

        #region Mouse Interaction State
        private Vec3 cutByClicksDesiredUp;
        private Vec3? lastViewDirDuringUserRotation;
        private Vec3? lastViewRightDuringUserRotation;
        private Vec3 cutViewLastAxisRight;
        private Vec3 cutViewLastAxisUp;
        private Vec3 cutViewLastViewDirection;
        private bool isRightBTNDown;
        private System.Windows.Point cutViewLastMousePosition;
        private Vector accumulatedMouseDelta;
        private Vector mouseSecondaryViewMoveRotateChangeThreshold;
        private readonly double initialMouseSecondaryViewMoveRotateChangeThreshold = 7d;
        private readonly double secondMouseSecondaryViewMoveRotateChangeThreshold = 20d;
        private Matrix4 oldCutViewMatrix;
        private bool _spaceRulerMarkerUpdateNeeded;
        /// <summary>
        /// Weak references let these collections track viewer objects without keeping them alive. A
        /// target may already have been collected when it is read, so TryGetTarget can fail.
        /// </summary>
        private HashSet<WeakReference<ViewerObject>> opacityChangedObjects = new HashSet<WeakReference<ViewerObject>>();
        private List<WeakReference<ViewerObject>> objectsToRetryAdding = new List<WeakReference<ViewerObject>>();
        private bool _mouseViewWasActivatedDuringDefineByTwoPoints;
        #endregion

        #region Mouse Controls
        /// <summary>
        /// Each auto-rotation handler follows the same order: set the mode, store it as an int in
        /// ApplicationSettings as the default, reconfigure the edit interface, then push a view
        /// update through OnViewerDrawingViewChanged so the cut follows the new mode at once.
        /// </summary>
        public void autoRotationDisabledButton_Checked(object sender, RoutedEventArgs e)
        {
            autoOrientationMode = AutoOrientationMode.None;
            ApplicationSettings.ToothCutViewDefaultAutoRotationMode = (int)AutoOrientationMode.None;
            ConfigureEditInterfaceFromOrientationMode();
            OnViewerDrawingViewChanged(_scene);
        }
        public void autoRotationDiscreteButton_Checked(object sender, RoutedEventArgs e)
        {
            autoOrientationMode = AutoOrientationMode.LeftRightUpDown;
            ApplicationSettings.ToothCutViewDefaultAutoRotationMode = (int)AutoOrientationMode.LeftRightUpDown;
            ConfigureEditInterfaceFromOrientationMode();
            OnViewerDrawingViewChanged(_scene);
        }
        public void autoRotationSmoothButton_Checked(object sender, RoutedEventArgs e)
        {
            autoOrientationMode = AutoOrientationMode.Rotate_2;
            ApplicationSettings.ToothCutViewDefaultAutoRotationMode = (int)AutoOrientationMode.Rotate_2;
            ConfigureEditInterfaceFromOrientationMode();
            OnViewerDrawingViewChanged(_scene);
        }
        /// <summary>
        /// Unlike the other three handlers, this one does not write the mode to
        /// ApplicationSettings, so Rotate_1 is not kept as the default.
        /// </summary>
        public void autoRotationExperimentButton_Checked(object sender, RoutedEventArgs e)
        {
            autoOrientationMode = AutoOrientationMode.Rotate_1;
            ConfigureEditInterfaceFromOrientationMode();
            OnViewerDrawingViewChanged(_scene);
        }
        private void ConfigureEditInterfaceFromOrientationMode()
        {
            // The edit interface is created inside the Loaded handler, so before that this returns
            // without effect. The stored mode is applied on the next call.
            if (_alignmentEditInterface == null)
            {
                return;
            }
            // In-plane rotation controls are shown for every mode except Rotate_2; None,
            // LeftRightUpDown and Rotate_1 all set this to true.
            _alignmentEditInterface.ShowControlsForRotationInCutPlane = autoOrientationMode != AutoOrientationMode.Rotate_2;
        }

        public void SpaceRulerOpened(bool isOpen)
        {
            // Before the Loaded handler has created the settings panel, there is nothing to
            // update.
            if (_toothCutViewSettings == null)
            {
                return;
            }
            // Measuring is locked while the ruler is open and unlocked when it closes. The
            // checkbox handler is then called directly with null sender and args, so that handler
            // must tolerate null arguments.
            _toothCutViewSettings.allowMeasuringCheckBox.IsEnabled = !isOpen;
            allowMeasuringCheckBox_Checked(null, null);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// These four are assigned only in the Loaded handler, not in the constructor, so they stay
        /// null until the control has loaded. _mainwindow also stays null when the owner window is
        /// not a DentalCADWindow, because of the as-cast.
        /// </summary>
        private Scene _scene { get; set; }
        private Jaw _jaw { get; set; }
        private Window _ownerWindow { get; set; }
        private DentalCADWindow _mainwindow { get; set; }
        public DentalGUIHelper.DentalToolWindowBase ToolWindowHost { get; set; }

        /// <summary>
        /// Update back side coloring of the cut view so that we can visually determine if we are looking at left or right side
        /// </summary>
        private void UpdateCutFrontBackColor()
        {
            // Nothing to color before the Loaded handler has built the rectangle.
            // _orientationMarker is not checked separately; it is created right after
            // _cutRectangle there.
            if (_scene == null || _cutRectangle == null)
                return;
            // Check back side and whether the ground plane is above or below
            Vec3 viewDir = _scene.ViewDirection;
            // Dot product of the camera direction with the rectangle's world-space normal (its
            // local Z); at or below 0.001 the front colors apply, otherwise the back colors. View
            // (0,0,-1) against normal (0,0,1) gives -1, front; a normal (0,0,-1) gives 1, back; an
            // edge-on plane gives 0 and still counts as front.
            if (viewDir.Dot(_cutRectangle.MatrixToWorld.MultDirMatrix(Vec3.AxisZ)) <= 0.001)
            {
                _cutRectangle.ColorDiffuse = _cutColor;
                _cutRectangle.BorderColor = _cutBorderColor;
                _cutRectangle.HighlightColor = _cutBorderHighlightColor;
                _orientationMarker.ColorDiffuse = _cutCornerMarkerColor;
            }
            else
            {
                _cutRectangle.ColorDiffuse = _cutColorBackside;
                _cutRectangle.BorderColor = _cutBorderColorBackside;
                _cutRectangle.HighlightColor = _cutBorderHighlightColorBackside;
                _orientationMarker.ColorDiffuse = _cutCornerMarkerColorBackside;
            }
        }


        /// <summary>
        /// If this is true, no rays will be casted to determine a tooth for clicks on rectangle.
        /// </summary>
        public bool DisableToothSelection { get; set; } = false;
        private bool? _DisableToothSelectionBackup = null;

        public bool IsTemporaryDisabled
        {
            get { return _isTemporaryDisabled; }
        }


        private readonly Dictionary<ToothPartType, OverrideColor> overrideColors = new Dictionary<ToothPartType, OverrideColor>();
        private readonly HashSet<string> renderEffectNameBlacklist = new HashSet<string> { "CAM_LayeredEnamel", "CAM_SHD", "CAM_Block" };

        private bool initialWindowsPositionUpdateHackDone;
        private System.Windows.Point mwPosStart;
        private DentalBaseDotNet.Viewer.PolygonSelectionDisabledLock _polygonSelectionDisabledLock;
        private bool _moveByClickLocked;

        /// <summary>
        /// Bookkeeping sets for viewer objects; the corner marker is put into the ignored primary
        /// set in the Loaded handler.
        /// </summary>
        private HashSet<ViewerObject> _ignoredViewerObjectsPrimary = new HashSet<ViewerObject>();
        private HashSet<ViewerObject> _addedViewerObjectsPrimary = new HashSet<ViewerObject>();
        private HashSet<ViewerObject> _addedViewerObjectsSecondary = new HashSet<ViewerObject>();

        /// <summary>
        /// Constructor of CutView
        /// <para/>
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <param name="jaw">The jaw.</param>
        /// <param name="ownerWindow">The owner window.</param>
        /// <param name="toggleSettings">Delegate to toggle settings window if they are embedded. Set to null, if embedded window is not used.</param>
        public ToothCutView(Scene scene, Jaw jaw, Window ownerWindow, ToggleSettingsWindowDelegate toggleSettings)
        {
            // Without a scene or owner window the control is marked disposed and left
            // uninitialised: InitializeComponent does not run, and neither the Loaded handler nor
            // the disable-lock subscription is attached.
            if (scene == null || ownerWindow == null)
            {
                _disposed = true;
                return;
            }


            // The default filter accepts every viewer object.
            ViewerObjectsToAddFilter = x => true;

            _toggleSettingsWindow = toggleSettings;

            InitOverrideColors();
            InitializeComponent();

            // With no toggle delegate there is no embedded settings window to open, so the button
            // is hidden.
            if (_toggleSettingsWindow == null)
            {
                SettingsButton.Visibility = Visibility.Hidden;
            }

            this.Width = ApplicationSettings.ToothCutViewWidth;
            this.Height = ApplicationSettings.ToothCutViewHeight;
            cutViewControl = this.FindResource("cutViewControl") as CutViewControl; // So we can access binding expressions later 

            DentalConfig.VisualTreeConfigurator.Walk(this);
            // All scene-dependent setup is deferred to Loaded and wrapped in an HourGlassHolder,
            // and its order matters. Colors are read before the rectangle and edit interface that
            // use them, and the cut views are added before _cutView is dereferenced. The timer is
            // created before RegisterEvents so its Tick handler gets attached, and RegisterEvents
            // runs last, after every object it hooks exists.
            this.Loaded += (param0, param1) =>
            {
                using (new HourGlassHolder())
                { // This is why did we aim to get this progress indicator thing, to block user interactions as long it takes

                    _scene = scene;
                    _jaw = jaw;
                    _ownerWindow = ownerWindow;
                    _mainwindow = _ownerWindow as DentalCADWindow;

                    _toothCutViewSettings = new ToothCutViewSettings(this);

                    _cutColor = DentalData.Config.ColorParams.GetColor("ToothCutViewWindowBorder");
                    _cutBorderColor = DentalData.Config.ColorParams.GetColor("ToothCutViewRectangleBorder");
                    _cutBorderHighlightColor = DentalData.Config.ColorParams.GetColor("ToothCutViewRectangleBorderHighlight");
                    _cutCornerMarkerColor = DentalData.Config.ColorParams.GetColor("ToothCutViewCornerMarkerColor");

                    _cutColorBackside = DentalData.Config.ColorParams.GetColor("ToothCutViewWindowBorderBackside", _cutColor);
                    _cutCornerMarkerColorBackside = DentalData.Config.ColorParams.GetColor("ToothCutViewCornerMarkerColorBackside", _cutCornerMarkerColor);
                    _cutBorderColorBackside = DentalData.Config.ColorParams.GetColor("ToothCutViewRectangleBorderBackside", _cutBorderColor);
                    _cutBorderHighlightColorBackside = DentalData.Config.ColorParams.GetColor("ToothCutViewRectangleBorderHighlightBackside", _cutBorderHighlightColor);

                    this.DisableToothSelection = false;
                    UpdateToothBow();

                    _cutRectangle = new CutViewRectangleObject(_scene)
                    {
                        ColorDiffuse = _cutColor,
                        BorderColor = _cutBorderColor,
                        HighlightColor = _cutBorderHighlightColor,
                        LineThickness = 3,
                        SerializationDisabled = true,
                        IsMouseCollider = MouseColliderState.Inactive, // We will use our own mouse events in the controller
                        NameShort = "CutViewBuccalCutRectangle"
                    };


                    // The corner marker is kept out of the primary-object bookkeeping via the
                    // ignored set. Like the rectangle, it becomes a child of the edit interface
                    // below.
                    _orientationMarker = AddCornerMarker(_scene);
                    _ignoredViewerObjectsPrimary.Add(_orientationMarker);

                    ConfigureCutRectangleAppearance();




                    // Create edit interface and add rectangle to it
                    _alignmentEditInterface = new CutViewEditInterface(_scene, _cutColor, _cutColor, _cutColor);
                    _alignmentEditInterface.Enabled = true; // default enabled
                    _alignmentEditInterface.ChildObjectAdd(_cutRectangle, false);
                    _alignmentEditInterface.ChildObjectAdd(_orientationMarker, false);
                    _alignmentEditInterface.SetCornerMarker(_orientationMarker);
                    _alignmentEditInterface.IsAddedToViewer = true;
                    _alignmentEditInterface.NameShort = "CutViewAlignmentEditInterface";
                    _alignmentEditInterface.SerializationDisabled = true;

                    // Add cut view and buttons to controls panel
                    AddCutViewsToMainWindow();

                    AddAllObjects();
                    SetInitialCutPosition();
                    OnViewerDrawingViewChanged(_scene);

                    // The rectangle is made visible only after the objects are added and the
                    // initial cut position and view update are done.
                    _cutRectangle.IsAddedToViewer = true;

                    _cutView.OnSpaceRulerMarkerUpdateNeeded(); // Force update

                    _toothCutViewSettings.cutsMovableButton.IsChecked = true;
                    _toothCutViewSettings.showCutsButton.IsChecked = true;

                    _toothCutViewSettings.InitializeFromApplicationSettings();

                    // One-second timer; its Tick is hooked to OnUpdateSecondaryColorsTimerElapsed
                    // by RegisterEvents a few lines down, not here.
                    _materialUpdateTimer = new DispatcherTimer();
                    _materialUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, _updateTimerInterval);
                    _materialUpdateTimer.Start();

                    InitMouseHint();

                    UpdateCutRectangleFromCutView();
                    RegisterEvents();
                }

                // HasShaderSupport is nullable; an unknown value counts as no support and turns
                // off the intersection-line mode.
                if (!(_scene.HasShaderSupport ?? false))
                    _toothCutViewSettings.DisableIntersectionLineMode();

                DentalConfig.VisualTreeConfigurator.Walk(_toothCutViewSettings);

                // Force clickmode
                MoveByClickButton.IsChecked = true;
            };
            // Subscribed outside RegisterEvents, so UnregisterEvents never removes it. The control
            // therefore keeps listening while temporarily disabled, which is how it receives the
            // change that re-enables it.
            DentalHelperLib.CutViewDisabledLock.OnCutViewDisabledChanged += OnCutViewTemporaryDisabledChanged;
        }

        private void TemporarilyDisableCutView(bool disable)
        {
            // A request for the current state returns early. This also means the enable branch
            // only runs after a disable branch has taken both locks that it later disposes.
            if (IsTemporaryDisabled == disable) return;

            _isTemporaryDisabled = disable;
            if (disable)
            {
                // The bow timer is stopped and events are detached before the objects are removed.
                // Then the secondary scene's drawing and input are frozen with locks, the objects
                // are removed, and the viewer is swapped for the gray overlay.
                StopBowUpdateTimer();
                UnregisterEvents();
                if (_quickMeasureHelper != null)
                {
                    _quickMeasureHelper.Enabled = false;
                }

                _cutViewDrawLock = _cutView.SceneSecondary.GetSuppressDrawLock(); /* Stop cut view from re-drawing itself */
                _cutViewInputLock = _cutView.SceneSecondary.GetSuppressUserInputLock(); /* Stop cut view from reacting to user input */

                RemoveAllObjects();
                viewerContentControl.Visibility = Visibility.Hidden;
                disabledGrayOutRect.Visibility = Visibility.Visible;

                // Any checked toggle buttons are unchecked, so no click, settings or two-point
                // mode remains on while disabled.
                if (SettingsButton.IsChecked ?? false)
                    SettingsButton.IsChecked = false;

                if (MoveByClickButton.IsChecked ?? false)
                    MoveByClickButton.IsChecked = false;

                // Disable DirectManipulation
                if (defineByTwoPointsButton.IsChecked ?? false)
                    defineByTwoPointsButton.IsChecked = false;
            }
            else
            {
                // Enabling reverses the steps: events and objects come back before the locks are
                // released, then the view and tooth bow are refreshed.
                RegisterEvents();
                if (_quickMeasureHelper != null)
                {
                    _quickMeasureHelper.Enabled = true;
                }
                AddAllObjects();
                _cutViewDrawLock.Dispose();
                _cutViewDrawLock = null; /* Restore cut view redraw functionality */

                _cutViewInputLock.Dispose();
                _cutViewInputLock = null; /* Restore cut view user input */

                viewerContentControl.Visibility = Visibility.Visible;
                disabledGrayOutRect.Visibility = Visibility.Hidden;
                ViewerDrawingViewChanged(_scene);
                UpdateToothBow();
            }

            // These are applied in both directions, switching the control, the edit interface in
            // the main scene and the secondary scene together.
            IsEnabled = !disable;
            _alignmentEditInterface.Enabled = !disable;
            _cutView.SceneSecondary.Enabled = !disable;
        }

        private void RegisterEvents()
        {
            // Unsubscribing first means repeated calls leave each handler attached once, since
            // removing a handler that is not attached is a no-op in C#.
            UnregisterEvents();

            if (_ownerWindow != null)
                _ownerWindow.SizeChanged += OnMainWindowSizeChanged;

            if (_scene != null)
            {
                // The same handler serves both the before-processing mouse-down and mouse-up
                // events.
                _scene.OnMouseDownObjectBeforeProcessingObjects += this.OnMouseBeforeProcessingObject;
                _scene.OnMouseUpObjectBeforeProcessingObjects += this.OnMouseBeforeProcessingObject;
                _scene.OnMouseMoveOverObjectBeforeProcessingObjects += OnSceneMouseMoveOverObject;

                _scene.MouseUp += OnMainSceneMouseUp;
                _scene.LostFocus += OnSceneLostFocus;

                _scene.OnBeginFrame += OnMainViewerBeginFrame;
                _scene.OnViewerDrawingViewChanged += OnViewerDrawingViewChanged;
                _scene.MouseMove += OnSceneMouseMove;
                _scene.OnViewerKeyDown += OnSceneKeyDown;
                _scene.OnMouseDownObject += this.OnMouseDownObject;
                _scene.OnCreateCutViewContextMenu += OnCreateMainSceneCutViewContextMenu;

                _scene.OnAddObject += OnMainSceneViewerObjectAdded;
                _scene.OnRemoveObject += OnMainSceneViewerObjectRemoved;
            }

            if (_jaw != null)
            {
                // Both jaw events route to OnToothChanged.
                _jaw.OnToothChanged += new DentalData.ToothChangedEventHandler(OnToothChanged);
                _jaw.OnToothPartChanged += new DentalData.ToothPartChangedEventHandler(OnToothChanged);
            }

            if (_alignmentEditInterface != null)
            {
                _alignmentEditInterface.EditActionStepEvent += OnAlignmentEditInterfaceEditActionStepEvent;
                _alignmentEditInterface.EditActionFinishedEvent += OnAlignmentEditInterfaceEditActionFinishedEvent;
            }

            // The timer exists only after Loaded has created it, so a call made earlier skips the
            // Tick subscription.
            if (_materialUpdateTimer != null)
            {
                _materialUpdateTimer.Tick += OnUpdateSecondaryColorsTimerElapsed;
            }

            // Secondary-scene events are attached only once the cut view and its SceneSecondary
            // both exist.
            if (_cutView != null)
            {
                if (_cutView.SceneSecondary != null)
                {
                    _cutView.SceneSecondary.MouseMove += OnSceneSecondaryMouseMove;
                    _cutView.SceneSecondary.MouseDown += OnSceneSecondaryMouseDown;
                    _cutView.SceneSecondary.MouseUp += OnSecondarySceneMouseUp;
                    _cutView.SceneSecondary.OnFinishedFrame += OnSceneSecondaryViewerFinishedFrame;
                    _cutView.SceneSecondary.MouseWheel += OnSceneMouseWheel;
                    _cutView.SceneSecondary.OnBeginFrame += OnSecondarySceneBeginFrame;
                    _cutView.SceneSecondary.OnCreateContextMenu += OnSceneSecondaryCreateContextMenu;
                }
            }

            //Note: Update in UnregisterEvents if any events are added here
        }
        /// <summary>
        /// Mirrors RegisterEvents with -=. Removing the jaw handlers through freshly built
        /// delegates works because delegate equality compares target and method.
        /// </summary>
        private void UnregisterEvents()
        {
            if (_ownerWindow != null)
                _ownerWindow.SizeChanged -= OnMainWindowSizeChanged;
            if (_scene != null)
            {
                _scene.OnMouseDownObjectBeforeProcessingObjects -= this.OnMouseBeforeProcessingObject;
                _scene.OnMouseUpObjectBeforeProcessingObjects -= this.OnMouseBeforeProcessingObject;
                _scene.OnMouseMoveOverObjectBeforeProcessingObjects -= OnSceneMouseMoveOverObject;

                _scene.MouseUp -= OnMainSceneMouseUp;
                _scene.LostFocus -= OnSceneLostFocus;

                _scene.OnBeginFrame -= OnMainViewerBeginFrame;
                _scene.OnViewerDrawingViewChanged -= OnViewerDrawingViewChanged;
                _scene.MouseMove -= OnSceneMouseMove;
                _scene.OnViewerKeyDown -= OnSceneKeyDown;
                _scene.OnMouseDownObject -= this.OnMouseDownObject;
                _scene.OnCreateCutViewContextMenu -= OnCreateMainSceneCutViewContextMenu;

                _scene.OnAddObject -= OnMainSceneViewerObjectAdded;
                _scene.OnRemoveObject -= OnMainSceneViewerObjectRemoved;
            }
            if (_jaw != null)
            {
                _jaw.OnToothChanged -= new DentalData.ToothChangedEventHandler(OnToothChanged);
                _jaw.OnToothPartChanged -= new DentalData.ToothPartChangedEventHandler(OnToothChanged);
            }

            if (_alignmentEditInterface != null)
            {
                _alignmentEditInterface.EditActionStepEvent -= OnAlignmentEditInterfaceEditActionStepEvent;
                _alignmentEditInterface.EditActionFinishedEvent -= OnAlignmentEditInterfaceEditActionFinishedEvent;
            }
            if (_materialUpdateTimer != null)
            {
                _materialUpdateTimer.Tick -= OnUpdateSecondaryColorsTimerElapsed;
            }
            // The SceneSecondary subscriptions from RegisterEvents have no matching -= in this
            // method; it ends by calling DetachCutViewEventHandlers instead.
            DetachCutViewEventHandlers();
        }



        #endregion

    }
}
