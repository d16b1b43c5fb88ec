/*
 * A WPF user control that shows a secondary cut view of the dental scene and keeps a movable cut
 * rectangle with a corner marker in the main scene. The constructor only stores the scene, jaw and
 * owner window. Building objects, colors, timers and event subscriptions is left to a one-time
 * Loaded handler. The auto-rotation buttons set the orientation mode, store most choices in the
 * application settings, reconfigure the edit interface and refresh the view.
 * TemporarilyDisableCutView switches between the live view and a grayed-out state. It takes draw
 * and input locks on the secondary scene when disabling and releases them when enabling.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalGUIHelper;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors;
using DentalProcessors.Views;
using Point = System.Windows.Point;
using Timer = System.Threading.Timer;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;
using Color = System.Drawing.Color;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaktionslogik für ToothCutView.xaml
	/// </summary>
	public partial class ToothCutView : UserControl, IDisposable, ToothCutViewController
	{
		#region flags to invert functionality
		public const Visibility PrototypeControlVisibility = Visibility.Collapsed;
		private CutViewControl cutViewControl;
		#endregion

		/// <summary>
		/// The enum values do not match what is stored in ToothCutViewDefaultAutoRotationMode: None
		/// stores 0, LeftRightUpDown stores 1, Rotate_2 stores 2, and Rotate_1 is never stored.
		/// </summary>
		private enum AutoOrientationMode
		{
			None = 0,
			Rotate_1 = 1,
			Rotate_2 = 2,
			LeftRightUpDown = 3,
		}

		/// <summary>
		/// Starts as None and changes only when one of the auto-rotation button handlers runs.
		/// </summary>
		private AutoOrientationMode autoOrientationMode = AutoOrientationMode.None;

		public int xOffset;
		private static bool DebugMode;
		private QuickMeasureHelper _quickMeasureHelper;
		private Vec3 _bowUp;
		protected CutViewControl _cutView;
		private Viewer.ContextMenusDisabledLock _cutViewContextMenuDisabledLock;
		private RectangleObject _clickRectangle;
		private Color _cutColor;
		private Color _cutCornerMarkerColor;
		private Color _cutBorderColor;
		private Color _cutBorderHighlightColor;
		private Color _cutColorBackside;
		private Color _cutCornerMarkerColorBackside;
		private Color _cutBorderColorBackside;
		private Color _cutBorderHighlightColorBackside;
		private CutViewRectangleObject _cutRectangle;
		private ViewerObject _orientationMarker;
		private ViewerObject _secondaryOrientationMarker;
		protected CutViewEditInterface _alignmentEditInterface;
		private SplineCurveDrawingInterface _toothBow;
		private const int _updateTimerInterval = 1000;
		private DispatcherTimer _bowUpdateTimer;
		private DispatcherTimer _materialUpdateTimer;
		private const double _rectSize = 10;
		private bool _disposed;
		private List<Tooth> _teethWithPosition;
		private bool _clipCapDrawingEnabled;
		private bool _clippedMeshDrawingEnabled;
		private bool _intersectionLineDrawingEnabled;
		private Matrix4 _alignmentEditInterfaceMatrixBackup;
		private bool _commitTwoPointDefinition;
		private CylinderObject _mouseHintPrimary;
		private CylinderObject _mouseHintSecondary;
		private const double minCutViewWidth = 0.03;
		private const double maxCutViewWidth = 100;
		private ToothCutViewSettings _toothCutViewSettings;
		private bool _isTemporaryDisabled;
		private Viewer.SuppressDrawLock _cutViewDrawLock;
		private Viewer.SuppressUserInputLock _cutViewInputLock;
		private Vec3 cutByClicksDesiredUp;
		private Vec3? lastViewDirDuringUserRotation;
		private Vec3? lastViewRightDuringUserRotation;
		private Vec3 cutViewLastAxisRight;
		private Vec3 cutViewLastAxisUp;
		private Vec3 cutViewLastViewDirection;
		private bool isRightBTNDown;
		private Point cutViewLastMousePosition;
		private Vector accumulatedMouseDelta;
		private Vector mouseSecondaryViewMoveRotateChangeThreshold;
		private Matrix4 oldCutViewMatrix;
		private bool _spaceRulerMarkerUpdateNeeded;
		private bool _mouseViewWasActivatedDuringDefineByTwoPoints;
		private bool? _DisableToothSelectionBackup;
		private bool initialWindowsPositionUpdateHackDone;
		private Point mwPosStart;
		private Viewer.PolygonSelectionDisabledLock _polygonSelectionDisabledLock;
		private bool _moveByClickLocked;
		private ToggleSettingsWindowDelegate _toggleSettingsWindow;

		/// <summary>
		/// Binds to the Win32 SetWindowPos function in user32, which moves, resizes or reorders a
		/// window given its handle; the return is declared as IntPtr.
		/// </summary>
		[DllImport("User32", EntryPoint = "SetWindowPos")]
		private static extern IntPtr SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint wCmd);

		/// <summary>
		/// Each auto-rotation handler follows the same order: set the mode, persist it as the
		/// default, reconfigure the edit interface, then redraw through OnViewerDrawingViewChanged
		/// so the new mode applies at once.
		/// </summary>
		public void autoRotationDisabledButton_Checked(object sender, RoutedEventArgs e)
		{
			autoOrientationMode = AutoOrientationMode.None;

			Config.ApplicationSettings.ToothCutViewDefaultAutoRotationMode = 0;

			ConfigureEditInterfaceFromOrientationMode();
			OnViewerDrawingViewChanged(_scene);
		}

		/// <summary>
		/// The discrete button maps to LeftRightUpDown, whose enum value is 3, but it persists 1.
		/// </summary>
		public void autoRotationDiscreteButton_Checked(object sender, RoutedEventArgs e)
		{
			autoOrientationMode = AutoOrientationMode.LeftRightUpDown;

			Config.ApplicationSettings.ToothCutViewDefaultAutoRotationMode = 1;

			ConfigureEditInterfaceFromOrientationMode();
			OnViewerDrawingViewChanged(_scene);
		}

		public void autoRotationSmoothButton_Checked(object sender, RoutedEventArgs e)
		{
			autoOrientationMode = AutoOrientationMode.Rotate_2;

			Config.ApplicationSettings.ToothCutViewDefaultAutoRotationMode = 2;

			ConfigureEditInterfaceFromOrientationMode();
			OnViewerDrawingViewChanged(_scene);
		}

		/// <summary>
		/// The experiment mode is not written to the settings, so the stored default stays whatever
		/// an earlier button saved.
		/// </summary>
		public void autoRotationExperimentButton_Checked(object sender, RoutedEventArgs e)
		{
			autoOrientationMode = AutoOrientationMode.Rotate_1;
            ConfigureEditInterfaceFromOrientationMode();
			OnViewerDrawingViewChanged(_scene);
		}

		/// <summary>
		/// Returns without effect until the Loaded handler has created the edit interface. In-plane
		/// rotation controls stay visible in every mode except Rotate_2; for example, None,
		/// Rotate_1 and LeftRightUpDown all show them.
		/// </summary>
		private void ConfigureEditInterfaceFromOrientationMode()
		{
			if (_alignmentEditInterface == null)
			{
				return;
			}

            _alignmentEditInterface.ShowControlsForRotationInCutPlane = autoOrientationMode != AutoOrientationMode.Rotate_2;
        }

		/// <summary>
		/// Nothing happens before Loaded has created the settings panel. While the space ruler is
		/// open, the measuring checkbox cannot be toggled. Its handler is then called with null
		/// arguments so the measuring state is worked out again for the new enabled state.
		/// </summary>
		public void SpaceRulerOpened(bool isOpen)
		{
			if (_toothCutViewSettings == null)
			{
				return;
			}
			
			_toothCutViewSettings.allowMeasuringCheckBox.IsEnabled = !isOpen;
			allowMeasuringCheckBox_Checked(null, null);
		}

		protected Scene _scene { get; set; }

		protected Jaw _jaw { get; set; }

		private Window _ownerWindow { get; set; }

		private DentalCADWindow _mainwindow { get; set; }

		public DentalToolWindowBase ToolWindowHost { get; set; }

		/// <summary>
		/// The rectangle's local Z axis is mapped into world space and compared with the view
		/// direction. A dot product of at most 0.001 counts as the front side, so an edge-on view
		/// (dot 0) still gets the front colors. Any larger value switches the rectangle and the
		/// corner marker to the backside colors. The marker is not null-checked, so this relies on
		/// it being created in Loaded alongside the rectangle.
		/// </summary>
		private void UpdateCutFrontBackColor()
		{
			if (_scene == null || _cutRectangle == null)
			{
				return;
			}

			Vec3 viewDir = _scene.ViewDirection;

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
		/// Gets or sets the disable tooth selection.
		/// </summary>
		public bool DisableToothSelection { get; set; }


		#region ToothViewDestruction
		public bool IsTemporaryDisabled => _isTemporaryDisabled;

		List<IDisposable> toDisposeInMainViewer = new List<IDisposable>();
		#endregion

		#region Standardsachen
		public int yOffset = -25;

		private double _lastBowParam = 0.5;

		private Color _occlusalRotationAxisColor = Config.ColorParams.GetColor("ToothCutViewOcclusalRotationColor");

		public bool EnterMoveByClickWhenLoaded { get; set; } = true;

		private Tuple<int, int> _clipPlaneIds = new Tuple<int, int>(0, 1);

		/// <summary>
		/// Positioning uses the button that show/hide does not use: if show/hide uses the middle
		/// button, positioning uses the right one, and otherwise the middle one.
		/// </summary>
		private System.Windows.Forms.MouseButtons mouseButtonToUseForPositioning = Config.ApplicationSettings.ShowHideObjectsWithMouseButtonClicksUseMiddle
			? System.Windows.Forms.MouseButtons.Right
			: System.Windows.Forms.MouseButtons.Middle;

		private readonly double initialMouseSecondaryViewMoveRotateChangeThreshold = 7;
		private readonly double secondMouseSecondaryViewMoveRotateChangeThreshold = 20;

		private SphereObject[] _clickMarkers = new SphereObject[2];

		/// <summary>
		/// WeakReference entries do not keep the tracked viewer objects alive, so entries may point
		/// to objects that have already been collected.
		/// </summary>
		private HashSet<WeakReference<ViewerObject>> opacityChangedObjects = new HashSet<WeakReference<ViewerObject>>();

		private List<WeakReference<ViewerObject>> objectsToRetryAdding = new List<WeakReference<ViewerObject>>();

		private ConcurrentDictionary<ViewerObject, ViewerObject> _mainViewIntersectionCurveObjects = new ConcurrentDictionary<ViewerObject, ViewerObject>();

		private Dictionary<ToothPartType, OverrideColor> overrideColors = new Dictionary<ToothPartType, OverrideColor>();

		/// <summary>
		/// Effect names are matched exactly and case-sensitively by the default string comparer of
		/// the HashSet.
		/// </summary>
		private HashSet<string> renderEffectNameBlacklist = new HashSet<string>() { "CAM_LayeredEnamel", "CAM_SHD", "CAM_Block" };

		private HashSet<ViewerObject> _ignoredViewerObjectsPrimary = new HashSet<ViewerObject>();

		private HashSet<ViewerObject> _addedViewerObjectsPrimary = new HashSet<ViewerObject>();

		private HashSet<ViewerObject> _addedViewerObjectsSecondary = new HashSet<ViewerObject>();
		#endregion

		/// <summary>
		/// If the scene or owner window is null, the control is marked disposed and returns before
		/// InitializeComponent. It then has no content, and the Loaded handler is never attached.
		/// </summary>
		public ToothCutView(Scene scene, Jaw jaw, Window ownerWindow, ToggleSettingsWindowDelegate toggleSettings)
		{
			if (scene == null || ownerWindow == null)
			{
				_disposed = true;

				return;
			}
			// By default every viewer object passes the add filter.
			ViewerObjectsToAddFilter = x => true;

			_toggleSettingsWindow = toggleSettings;

			// Override colors are set up before InitializeComponent, so they already exist when
			// the XAML content is created.
			InitOverrideColors();

			InitializeComponent();
			// Without a toggle delegate the settings button would have nothing to do, so it is
			// hidden.
			if (_toggleSettingsWindow == null)
			{
				SettingsButton.Visibility = Visibility.Collapsed;
			}
			Width = Config.ApplicationSettings.ToothCutViewWidth;
			Height = Config.ApplicationSettings.ToothCutViewHeight;
			// The `as` cast yields null if the resource exists but is not a CutViewControl.
			cutViewControl = FindResource("cutViewControl") as CutViewControl;
			VisualTreeConfigurator.Walk(this);


			_scene = scene;
			_jaw = jaw;
			_ownerWindow = ownerWindow;
			// Stays null when the owner window is not a DentalCADWindow.
			_mainwindow = _ownerWindow as DentalCADWindow;

			Loaded += ToothCutView_Loaded;

			// The handler is attached to a static event, which keeps a reference to this control
			// for as long as it stays subscribed.
			CutViewDisabledLock.OnCutViewDisabledChanged += OnCutViewTemporaryDisabledChanged;
		}

		public event EventHandler<Matrix4> OnAlignmentEditInterfaceChanged;

		public event EventHandler<Matrix4> OnViewMatrixChanged;

		/// <summary>
		/// Dereferences the edit interface without a check, so it may only be called after the
		/// Loaded handler has created it.
		/// </summary>
		protected void InvokeOnAlignmentEditInterfaceChanged()
		{
			OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
		}

		/// <summary>
		/// Is called when the tool is opned.
		/// </summary> 
		private void ToothCutView_Loaded(object sender, RoutedEventArgs e)
		{
			// WPF raises Loaded again when a control is re-inserted into the visual tree;
			// unsubscribing first makes this setup run only once.
			Loaded -= ToothCutView_Loaded;
			// The holder is disposed at the end of the block, so it spans the whole object setup
			// but not the later settings tweaks.
			using (HourGlassHolder hourglassHolder = new HourGlassHolder())
			{
				_toothCutViewSettings = new ToothCutViewSettings(this);

				_cutColor = Config.ColorParams.GetColor("ToothCutViewWindowBorder");
				_cutBorderColor = Config.ColorParams.GetColor("ToothCutViewRectangleBorder");
				_cutBorderHighlightColor = Config.ColorParams.GetColor("ToothCutViewRectangleBorderHighlight");
				_cutCornerMarkerColor = Config.ColorParams.GetColor("ToothCutViewCornerMarkerColor");

				// Each backside color lookup passes the matching front color as its second
				// argument.
				_cutColorBackside = Config.ColorParams.GetColor("ToothCutViewWindowBorderBackside", _cutColor);
				_cutCornerMarkerColorBackside = Config.ColorParams.GetColor("ToothCutViewCornerMarkerColorBackside", _cutCornerMarkerColor);
				_cutBorderColorBackside = Config.ColorParams.GetColor("ToothCutViewRectangleBorderBackside", _cutBorderColor);
				_cutBorderHighlightColorBackside = Config.ColorParams.GetColor("ToothCutViewRectangleBorderHighlightBackside", _cutBorderHighlightColor);

				DisableToothSelection = false;
				UpdateToothBow();

				_cutRectangle = new CutViewRectangleObject(_scene)
				{
					ColorDiffuse = _cutColor,
					BorderColor = _cutBorderColor,
					HighlightColor = _cutBorderHighlightColor,
					LineThickness = 3,
					SerializationDisabled = true,
					IsMouseCollider = MouseColliderState.Yes,
					NameShort = "CutViewBuccalCutRectangle"
				};

				_orientationMarker = AddCornerMarker(_scene);
				_ignoredViewerObjectsPrimary.Add(_orientationMarker);

				ConfigureCutRectangleAppearance();

				// The same cut color is passed for all three color arguments of the edit
				// interface.
				_alignmentEditInterface = new CutViewEditInterface(_scene, _cutColor, _cutColor, _cutColor)
				{
					Enabled = true
				};
				_alignmentEditInterface.ChildObjectAdd(_cutRectangle, false);
				_alignmentEditInterface.ChildObjectAdd(_orientationMarker, false);
				_alignmentEditInterface.SetCornerMarker(_orientationMarker);
				_alignmentEditInterface.IsAddedToViewer = true;
				_alignmentEditInterface.NameShort = "CutViewAlignmentEditInterface";
				_alignmentEditInterface.SerializationDisabled = true;
				_alignmentEditInterface.RotationOnDoubleClickEnabled = Config.ApplicationSettings.ToothCutViewRotationOnArrowDoubleClickEnabled;
				// _cutView is dereferenced a few lines below by OnSpaceRulerMarkerUpdateNeeded, so
				// it must be set by the time these calls return.
				AddCutViewsToMainWindow();
				AddAllObjects();

				SetInitialCutPosition();

				OnViewerDrawingViewChanged(_scene);
				// The rectangle is added to the viewer only after its initial position and the
				// first view refresh.
				_cutRectangle.IsAddedToViewer = true;

				_cutView.OnSpaceRulerMarkerUpdateNeeded();

				_toothCutViewSettings.cutsMovableButton.IsChecked = true;
				_toothCutViewSettings.showCutsButton.IsChecked = true;
				_toothCutViewSettings.InitializeFromApplicationSettings();

				// The timer ticks once per second (_updateTimerInterval is 1000 ms). Its Tick
				// handler is attached in RegisterEvents, which must run after this point;
				// otherwise its null check skips the Tick subscription.
				_materialUpdateTimer = new DispatcherTimer
				{
					Interval = new TimeSpan(0, 0, 0, 0, _updateTimerInterval),
				};
				_materialUpdateTimer.Start();

				InitMouseHint();

				UpdateCutRectangleFromCutView();

				// Events are registered last, so none of the handlers fire during setup. The
				// back-color handler is then called once with null arguments to apply the current
				// background.
				RegisterEvents();
				_scene_BackColorChanged(null, null);
			}

			// Intersection-line mode is turned off unless the scene reports shader support as
			// true.
			if (_scene.HasShaderSupport != true)
			{
				_toothCutViewSettings.DisableIntersectionLineMode();
			}

			// The settings panel gets the same visual-tree configuration that the constructor
			// applies to this control.
			VisualTreeConfigurator.Walk(_toothCutViewSettings);

			if (EnterMoveByClickWhenLoaded)
			{
				// Setting IsChecked to true on a WPF toggle button raises its Checked event, so
				// move-by-click mode is entered through its normal handler.
				MoveByClickButton.IsChecked = true;
			}
		}

		/// <summary>
		/// Calling it with the current state does nothing. The enable branch runs only after the
		/// disable branch has set the flag and created both locks, so disposing them without a null
		/// check relies on that order. Objects are re-added before the draw lock is released, so
		/// their re-insertion is not drawn piece by piece.
		/// </summary>
		private void TemporarilyDisableCutView(bool disable)
		{
			if (IsTemporaryDisabled == disable)
			{
				return;
			}

			_isTemporaryDisabled = disable;

			if (disable)
			{
				StopBowUpdateTimer();
				UnregisterEvents();
                if (_quickMeasureHelper != null)
				{
					_quickMeasureHelper.Enabled = false;
				}
				_cutViewDrawLock = _cutView.SceneSecondary.GetSuppressDrawLock();
				_cutViewInputLock = _cutView.SceneSecondary.GetSuppressUserInputLock();
				RemoveAllObjects();
				viewerContentControl.Visibility = Visibility.Collapsed;
				disabledGrayOutRect.Visibility = Visibility.Visible;

				// Unchecking raises each button's Unchecked handler, which leaves settings,
				// move-by-click and two-point definition modes before the view goes gray.
				if (SettingsButton.IsChecked == true)
				{
					SettingsButton.IsChecked = false;
				}

				if (MoveByClickButton.IsChecked == true)
				{
					MoveByClickButton.IsChecked = false;
				}

				if (defineByTwoPointsButton.IsChecked == true)
				{
					defineByTwoPointsButton.IsChecked = false;
				}
			}
			else
			{
				RegisterEvents();
                if (_quickMeasureHelper != null)
				{
					_quickMeasureHelper.Enabled = true;
				}
				AddAllObjects();
				_cutViewDrawLock.Dispose();
				_cutViewDrawLock = null;
				_cutViewInputLock.Dispose();
				_cutViewInputLock = null;
				viewerContentControl.Visibility = Visibility.Visible;
				disabledGrayOutRect.Visibility = Visibility.Collapsed;

				_scene_BackColorChanged(null, null);
				ViewerDrawingViewChanged(_scene);

				// The tooth bow is rebuilt because tooth changes were not received while events
				// were unregistered.
				UpdateToothBow();
			}

			// Both branches end by aligning the control, the edit interface and the secondary
			// scene with the new state.
			IsEnabled = !disable;

			_alignmentEditInterface.Enabled = !disable;
			_cutView.SceneSecondary.Enabled = !disable;
		}

		/// <summary>
		/// Each event source is null-checked, so an early call subscribes only to the sources that
		/// exist. For example, before Loaded the timer is null and its Tick is not hooked.
		/// </summary>
		protected virtual void RegisterEvents()
		{
			// In C#, += adds a second entry when a handler is already attached, so earlier
			// subscriptions are removed first to avoid duplicate calls when this runs again.
			UnregisterEvents();

			if (_ownerWindow != null)
			{
				_ownerWindow.SizeChanged += OnMainWindowSizeChanged;
			}

			if (_scene != null)
			{
				_scene.OnMouseDownObjectBeforeProcessingObjects += OnMouseDownBeforeProcessingObject;
				_scene.OnMouseUpObjectBeforeProcessingObjects += OnMouseUpBeforeProcessingObject;
				_scene.OnMouseMoveOverObjectBeforeProcessingObjects += OnSceneMouseMoveOverObject;
				_scene.MouseUp += OnMainSceneMouseUp;
				_scene.LostFocus += OnSceneLostFocus;
				_scene.OnBeginFrame += OnMainViewerBeginFrame;
				_scene.OnViewerDrawingViewChanged += OnViewerDrawingViewChanged;
				_scene.MouseMove += OnSceneMouseMove;
				_scene.OnViewerKeyDown += OnSceneKeyDown;
				_scene.OnMouseDownObject += OnMouseDownObject;
				_scene.OnCreateCutViewContextMenu += OnCreateMainSceneCutViewContextMenu;
				_scene.OnAddObject += OnMainSceneViewerObjectAdded;
				_scene.OnRemoveObject += OnMainSceneViewerObjectRemoved;
				_scene.BackColorChanged += _scene_BackColorChanged;
				_scene.OnVisibilityGroupNameChanged += _scene_OnVisibilityGroupNameChanged;
			}

			if (_jaw != null)
			{
				// Changes to a whole tooth and to a tooth part both go to the same handler.
				_jaw.OnToothChanged += OnToothChanged;
				_jaw.OnToothPartChanged += OnToothChanged;

			}

			if (_alignmentEditInterface != null)
			{
				_alignmentEditInterface.EditActionStepEvent += OnAlignmentEditInterfaceEditActionStepEvent;
				_alignmentEditInterface.EditActionFinishedEvent += OnAlignmentEditInterfaceEditActionFinishedEvent;
			}

			if (_materialUpdateTimer != null)
			{
				_materialUpdateTimer.Tick += OnUpdateSecondaryColorsTimerElapsed;
			}

			// The secondary scene's mouse, frame and context-menu events are wired only once the
			// cut view and its secondary scene exist.
			if (_cutView != null && _cutView.SceneSecondary != null)
			{
				_cutView.SceneSecondary.MouseMove += OnSceneSecondaryMouseMove;
				_cutView.SceneSecondary.MouseDown += OnSceneSecondaryMouseDown;
				_cutView.SceneSecondary.MouseUp += OnSecondarySceneMouseUp;


				_cutView.SceneSecondary.OnFinishedFrame += OnSceneSecondaryViewerFinishedFrame;

				_cutView.SceneSecondary.MouseWheel += OnSceneMouseWheel;
				_cutView.SceneSecondary.OnBeginFrame += OnSecondarySceneBeginFrame;
				_cutView.SceneSecondary.OnCreateContextMenu += OnSceneSecondaryCreateContextMenu;
				_cutView.SceneSecondary.OnContextMenuImmediatlyBeforeShow += OnSecondarySceneContextMenuImmediatlyBeforeShow;
			}
		}
	}
}
