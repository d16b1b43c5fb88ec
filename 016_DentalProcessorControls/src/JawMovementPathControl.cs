/*
 * A WPF control that loads jaw-motion recordings, lists the movement paths they contain and plays
 * the selected path step by step in the 3D scene. The CurrentPath setter is the central reset
 * point. It clears every marker, resizes the step slider and draws colored markers for each
 * tracked point at each step, with optional per-step rotation-axis arrows. Clearing runs through
 * ClearMarker, which disposes tracked-point markers, the jaw ghost, step markers, solver markers
 * and axis markers, and unchecks the solver checkboxes. The rotation-axis properties depend on one
 * another: allowed comes from a setting plus a cached feature check, possible also needs solver
 * results, and enabled also needs the expander to be open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalData.Config;
using DentalProcessors;
using DentalProcessors.Models.Interface;

using DentalBaseDotNet;

using DentalGUIHelper;
using DentalHelperLib;
using System.Windows.Media.Animation;

namespace DentalProcessorControls {
    /// <summary>
    /// Interaction logic for JawMovementPathControl.xaml
    /// </summary>
    public partial class JawMovementPathControl :
            IJawMovementControl, INotifyPropertyChanged, ICanDropFilesToMainWindow {
        #region classes

        /// <summary>
        /// A wrapper that the combo box and the overlay list show for each entry. Entries whose
        /// path is null serve as the none, load-from-file and select-all entries.
        /// </summary>
        public class ComboJawMovementPath : INotifyPropertyChanged {
            public JawMovementPath path;
            public int ID;
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The translator defaults to the application-wide one and can be replaced, for example
            /// by tests.
            /// </summary>
            internal ITranslationProvider TranslationProvider { get; set; } = ConfigBase.Translation;

            /// <summary>
            /// This is tri-state for the select-all entry: null shows a partial selection. Only the
            /// property setter raises PropertyChanged, so writing the field directly does not
            /// update the UI.
            /// </summary>
            public bool? _IsWPFOverlayPathSelected = false;
            public bool? IsWPFOverlayPathSelected {
                get {
                    return _IsWPFOverlayPathSelected;
                }
                set {
                    _IsWPFOverlayPathSelected = value;

                    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsWPFOverlayPathSelected"));
                }
            }

            private string _name;
            public string Name {
                get {
                    // An entry without a name shows the translated "none" text. This is how
                    // nonePathOption appears in the list.
                    if (_name == null) {
                        return TranslationProvider["JawMovementPathControl.SelectJawMotionFileNone"];
                    }
                    return _name;
                }
                set {
                    _name = value;
                }
            }

            public string ToolTip {
                get {
                    if (path != null) {
                        return "Position["+path.PositionName+"]";
                    } else {
                        return this.ToString();
                    }
                }
            }

            public string NameForDisplay {
                get {
                    return this.ToString();
                }
            }

            public override string ToString() {
                // The two sentinel names are translation keys, so they are shown translated. Every
                // other name is shown as stored.
                if (Name == "LoadFromFile" || Name == "SelectUnselectAll") {
                    return ConfigBase.Translation[Name];
                }
                return this.Name;
            }
        }
        #endregion classes
        /// <summary>
        /// The parameterless constructor refuses to run when movement paths are not supported, and
        /// creates no jaw or scene binding.
        /// </summary>
        public JawMovementPathControl() {
            if (!DentalProcessorDLL.JawMovementPathSupported) {
                throw new InvalidOperationException();
            }
            this.MovementPathListComboBox = new ObservableCollection<ComboJawMovementPath>();
            InitializeComponent();
        }

        /// <summary>
        /// Main constructor. It builds the UI, mirrors the global movement lock in IsEnabled, fills
        /// the path list and preselects the first entry.
        /// </summary>
        public JawMovementPathControl(DentalData.Jaw jaw, Scene scene, bool isInWizard = false, bool initDataBox = true) : base(jaw, scene) {
            try {                
                InitializeComponent();   
                IsEnabled = !IJawMovementControl.IsJawMovementLocked;              
            } catch (Exception ex) {
                ErrorReporting.HandleException(ex);
                SolverenMessageBox.Show(ex.ToString());
            }
            IsInWizard = isInWizard;
            
            VisualTreeConfigurator.Walk(this);
            
            // The control is its own binding source. The XAML binds to properties such as
            // MovementPathListComboBox and RotationAxisInformation.
            this.DataContext = this;
            Initialize();

            if (initDataBox) {
                
                // The first entry is selected only when PopulateDataBox reports success and
                // nothing is selected yet. A cancelled auto-load therefore leaves the selection
                // empty.
                bool populated = PopulateDataBox(true);
                if (comboxBoxPathSelection.Items.Count > 0 && comboxBoxPathSelection.SelectedItem == null && populated==true) {
                    comboxBoxPathSelection.SelectedItem = comboxBoxPathSelection.Items[0];
                }
            }      
            // The device-decoration checkbox is shown only when the jaw has a bite decoration, and
            // its default comes from a setting.
            if (JawRegistrationProcessor.IsBiteDecorationAvailable(Jaw)) {
                this.cbVisualizeDevice.Visibility = Visibility.Visible;
                this.cbVisualizeDevice.IsChecked = ApplicationSettings.JawMovementDefaultShowDecorationMesh;
            }
        }

        private bool IsInWizard {
            get;set;
        }

        /// <summary>
        /// Disposes the red markers of the current step. The list object is kept for reuse.
        /// </summary>
        private void ClearCurrentStepMarkers() {
            if (currentStepMarkers != null) {        
                foreach (var m in currentStepMarkers) {
                    m.Dispose();
                }
                currentStepMarkers.Clear();            
            }
        }
        /// <summary>
        /// Drops all solver debug markers in both render modes. Setting solverMarkers, the canvas
        /// and the tags to null makes initializeAxisSolver create them again.
        /// </summary>
        private void ClearSolverStepMarkers() {
            if (solverMarkers != null) {
                foreach (ViewerObject m in solverMarkers.Values) {
                    m?.Dispose();
                }
                solverMarkers = null;
            }
            if (solverMarkersCanvas != null) {
                solverMarkersCanvas.Dispose();
                solverMarkersCanvas = null;
            }
            solverMarkerTags = null;
            ClearSolverAxisMarkerDuringMovement();
        }
        /// <summary>
        /// Removes the drawn axis cylinders together with the per-step fit markers.
        /// </summary>
        private void ClearSolverAxisMarker() {
            if (solverMarkersForAxisVisualization != null) {
                foreach (ViewerObject m in solverMarkersForAxisVisualization.Values) {
                    m?.Dispose();
                }
                solverMarkersForAxisVisualization = null;
            }
            ClearSolverAxisMarkerDuringMovement();
        }
        private void ClearSolverAxisMarkerDuringMovement() {
            if (solverMarkersDuringMovement != null) {
                foreach (ViewerObject m in solverMarkersDuringMovement.Values) {
                    m?.Dispose();
                }
                solverMarkersDuringMovement = null;
            }
        }
        /// <summary>
        /// Resets all visual state built for a path: the tracked-point markers and canvas, the
        /// ghost and every solver marker. Both CurrentPath and a new combo selection rely on it
        /// before drawing again.
        /// </summary>
        private void ClearMarker() {
            if (trackedPointsMarkerCanvas != null) {
                trackedPointsMarkerCanvas.Dispose();
                trackedPointsMarkerCanvas = null;
            }
            if (trackedPointsMarker != null) {
                trackedPointsLocationPerKey = null;
                trackedPointsMarkerPerKey = null;
                foreach (ViewerObject m in trackedPointsMarker) {
                    m.Dispose();
                }
            }
            trackedPointsMarker = null;            
            if (jawGhost != null) {
                jawGhost.Dispose();
                jawGhost = null;
            }
            ClearCurrentStepMarkers();
            ClearSolverAxisMarker();
            ClearSolverStepMarkers();
            ClearSolverAxisMarkerDuringMovement();
            // Unchecking the three solver options makes a following initializeAxisSolver start
            // from the default point source and a single axis.
            if (showGhostCheckBox != null) {
                showGhostCheckBox.IsChecked = false;
            }
            if (useBoundingBoxEdgesInstead != null) {
                useBoundingBoxEdgesInstead.IsChecked = false;
            }
            if (addSecondAxis != null) {
                addSecondAxis.IsChecked = false;
            }
        }

        /// <summary>
        /// Reacts to the global movement lock. While intersection removal holds the lock, locking
        /// does not disable the control, because that removal disables only selected panels.
        /// </summary>
        protected override void OnJawMovementLockChanged(bool lockEnabled, int old_jaw_movement_step) {
            if (!_removingIntersections || !lockEnabled) {
                IsEnabled = !lockEnabled;
            }
            // On unlock, the path markers are rebuilt through Initialize before the base class
            // handles the change. Only after that is the old step restored on the slider.
            if (!lockEnabled) {
                Initialize();
                base.OnJawMovementLockChanged(lockEnabled, old_jaw_movement_step);
                if (StepsSlider != null) {
                    StepsSlider_ValueChanged(null, null);
                    if (old_jaw_movement_step >= -1) {                        
                        // The previous step is clamped into the slider range. With a range of 0 to
                        // 12, an old step of 20 becomes 12, and -1 becomes 0.
                        StepsSlider.Value = Math.Max(Math.Min(old_jaw_movement_step, StepsSlider.MaxSlider), StepsSlider.MinSlider);
                    }
                }                
            } else {
                base.OnJawMovementLockChanged(lockEnabled, old_jaw_movement_step);
            }
        }

        /// <summary>
        /// Setting a path clears all markers, resizes the slider, moves to step 0 and draws the
        /// tracked points of both jaws for every step. It also passes the path to the 2D path
        /// visualizer.
        /// </summary>
        public override JawMovementPath CurrentPath {
            get {
                return _CurrentPath;
            }
            set {
                // The step is set to -1 and the path to null before any clearing, so step handlers
                // triggered by the slider changes below find no path to apply.
                CurrentJawMovementStep = -1;
                _CurrentPath = null;
                // Marker and slider work happens only on the scene's own thread. Called from
                // another thread, the setter just swaps the path.
                if (Scene != null && !Scene.InvokeRequired) {
                    ClearMarker();
                    if (StepsSlider != null) {
                        StepsSlider.MinSlider = 0;
                        StepsSlider.MaxSlider = 0;
                        StepsSlider.Value = 0;
                        if (value == null || value.Steps == null || value.Steps.Count == 0) {
                            StepsSlider.IsEnabled = false;
                        } else {
                            StepsSlider.IsEnabled = true;
                            StepsSlider.MinSlider = 0;
                            // The maximum equals the step count, not the last index.
                            // GetTransformationMatrixForStepPosition clamps the extra value to the
                            // last step.
                            StepsSlider.MaxSlider = value.Steps.Count;
                        }
                    }
                }
                _CurrentPath = value;
                if (Scene != null && !Scene.InvokeRequired) {
                    if (StepsSlider != null) {
                        StepsSlider.Value = 0;
                    }
                    if (_CurrentPath != null && _CurrentPath.Steps != null && _CurrentPath.Steps.Count > 0 && Scene != null) {
                        CurrentJawMovementStep = 0;
                        double minDist = DentalData.Config.ApplicationSettings.JawMovementAllPointsVisualizationMinimumDistance;
                        // Pass 0 uses the lower jaw's tracked points and transformations; pass 1
                        // uses the upper jaw's.
                        for (int lowerJaw = 0; lowerJaw < 2; lowerJaw++) {
                            Dictionary<string, Vec3> trackingLocations = lowerJaw == 0 ? _CurrentPath.TrackedPointsLower : _CurrentPath.TrackedPointsUpper;
                            if (trackingLocations != null) {
                                for (int i = 0; i < _CurrentPath.Steps.Count; i++) {
                                    Matrix4 matrix = _CurrentPath.GetTransformationAbsolute(i, lowerJaw == 0, false);
                                    foreach (string key in trackingLocations.Keys) {
                                        Vec3 loc = trackingLocations[key];
                                        // Tracked points with NaN or infinite coordinates are
                                        // skipped for every step.
                                        if (!loc.isNaN_Or_Infinity) {
                                            loc = matrix * loc;
                                            System.Drawing.Color col = JawMovementPathWPFProjection.GetColorForName(key, Scene);
                                            if (trackedPointsMarker == null) {
                                                trackedPointsMarker = new List<ViewerObject>();
                                            }
                                            if (GetRenderMode() == 0) {
                                                if (trackedPointsMarkerPerKey == null) {
                                                    trackedPointsMarkerPerKey = new Dictionary<string, List<ViewerObject>>();
                                                }

                                                if (!trackedPointsMarkerPerKey.TryGetValue(key, out List<ViewerObject> sphereMarkersForCurrentKey)) {
                                                    trackedPointsMarkerPerKey[key] = sphereMarkersForCurrentKey = new List<ViewerObject>();
                                                } else {
                                                    //check if we need to add this marker based on minimum distance of track points
                                                    if (minDist > 0 && sphereMarkersForCurrentKey.Count > 1 && i > 0 && i < _CurrentPath.Steps.Count - 1 && loc.distanceTo(sphereMarkersForCurrentKey.Last().Location) < minDist) {
                                                        continue;
                                                    }
                                                }
                                                ViewerObject viewerObjectToAdd = Scene.AddSphereMarker(loc, DentalData.Config.ApplicationSettings.JawMovementAllPointsVisualizationRadiusSmall, col);
                                                sphereMarkersForCurrentKey.Add(viewerObjectToAdd);
                                                trackedPointsMarker.Add(viewerObjectToAdd);
                                            } else if (GetRenderMode() == 1) {
                                                if (trackedPointsLocationPerKey == null) {
                                                    trackedPointsLocationPerKey = new Dictionary<string, List<Vec3>>();
                                                }
                                                if (trackedPointsMarkerCanvas == null) {
                                                    trackedPointsMarkerCanvas = new CanvasObject(Scene) {
                                                        Lighting = false
                                                    };
                                                    Scene.AddObject(trackedPointsMarkerCanvas);
                                                }
                                                if (!trackedPointsLocationPerKey.TryGetValue(key, out List<Vec3> locationsBallsForCurrentKey)) {
                                                    trackedPointsLocationPerKey[key] = locationsBallsForCurrentKey = new List<Vec3>();
                                                } else {
                                                    //check if we need to add this marker based on minimum distance of track points
                                                    if (minDist > 0 && locationsBallsForCurrentKey.Count > 1 && i > 0 && i < _CurrentPath.Steps.Count - 1 && loc.distanceTo(locationsBallsForCurrentKey.Last()) < minDist) {
                                                        continue;
                                                    }
                                                }
                                                trackedPointsMarkerCanvas.AddBallWithRelativeRadius(loc, col, (float)DentalData.Config.ApplicationSettings.JawMovementAllPointsVisualizationRadiusSmall);
                                                locationsBallsForCurrentKey.Add(loc);
                                            }

                                            // Each key gets a single text label, placed at its
                                            // location in step 0.
                                            if (i == 0) {//add marker only once.
                                                TextObject text = Scene.AddTextMarker(loc, CurrentPath.TranslateTrackPointNameForViewer(key), 10, col);
                                                trackedPointsMarker.Add(text);
                                            }
                                        }
                                    }
                                }
                                // Arrows appear only when the setting is above 1 and the
                                // rotation-axis panel is allowed and open. Each arrow shows the
                                // screw axis of the motion from one step to the next, so step 0
                                // has none.
                                if (DentalData.Config.ApplicationSettings.JawMovementVisualizeEstimatedRotationAxis > 1 && this.IsShowRotationAxisAllowed && this.IsShowRotationAxisEnabled) {
                                    for (int i = 1; i < _CurrentPath.Steps.Count; i++) {
                                        Vec3 pointOnRotationAxis;
                                        double rotationAngle;
                                        Vec3 rotationAxis;
                                        if (CalculateMotionParameters(_CurrentPath.GetTransformationRelative(i, lowerJaw == 0, true), out rotationAxis, out rotationAngle, out pointOnRotationAxis)) {
                                            Vec3 from = pointOnRotationAxis - rotationAxis * DentalData.Config.ApplicationSettings.JawMovementVisualizeEstimatedRotationAxisLength;
                                            Vec3 to = pointOnRotationAxis + rotationAxis * DentalData.Config.ApplicationSettings.JawMovementVisualizeEstimatedRotationAxisLength;
                                            // The arrow spans the configured length on both sides
                                            // of the point on the axis. It is colored along a
                                            // false-color ramp from step 0 to the step count.
                                            ViewerObject viewerObjectToAdd = Scene.AddArrowMarker(from, to, DentalBaseNatives.FalseColor(i, 0, _CurrentPath.Steps.Count));
                                            if (trackedPointsMarker == null) {
                                                trackedPointsMarker = new List<ViewerObject>();
                                            }
                                            trackedPointsMarker.Add(viewerObjectToAdd);
                                        }
                                    }
                                }
                            }                            
                        }
                    }
                    // The 2D path visualizer gets the new path and step even when nothing was
                    // drawn in 3D.
                    if (pathVisualizerWPF != null) { 
                        pathVisualizerWPF.Path = CurrentPath;
                        pathVisualizerWPF.CurrentStep = CurrentJawMovementStep;
                    }
                    
                }
            }
        }

        
        /**
         * Grawe paper, Equ 49, page 137
         */
        private static bool CalculateMotionParameters(Matrix4 mat, out Vec3 rotationAxis, out double rotationAngle, out Vec3 pointOnRotationAxis) {            
            // Decomposes mat into translation and axis-angle rotation, and returns true with a
            // point on the rotation axis when that point can be computed. Scaling, shearing and
            // the homogeneous part are read but not used.
            Vec3 translationPart, scaling, shearing;
            double homogeneousDivide;
            mat.GetTransform(out translationPart, out rotationAxis, out rotationAngle, out scaling, out shearing, out homogeneousDivide);
            //Assume that in the wanted case we do not need shearing or scaling
            if (!rotationAxis.isNaN_Or_Infinity && !rotationAxis.isZeroVector && Math.Abs(rotationAngle) > 0 && !translationPart.isNaN_Or_Infinity) {
                Matrix4 translation = Matrix4.Rotation(rotationAxis, rotationAngle) * Matrix4.Translation(translationPart);
                Vec3 pointOn = Vec3.Zero;
                if (translationPart.isZeroVector) {
                    pointOn = Vec3.Zero;
                } else {
                    //Grawe paper, Equ. 2, page 130
                    Vec3 k = rotationAxis.GetNormalized();
                    // The steps below use k, the normalized axis, and t, the translation.
                    Vec3 tpLeft = translationPart;
                    double kDotTPLeft = rotationAxis.Dot(translationPart);
                    Vec3 rightHandSide = k * kDotTPLeft;                                        
                    Vec3 tPMinusRHS = tpLeft - rightHandSide;
                    //Grawe paper, Equ. 27, page 135
                    double tanha = Math.Tan(rotationAngle / 2);
                    Vec3 sinacn = k * tanha;
                    //Grawe paper, Equ. 28, page 135
                    double divisor = 2 * sinacn.Dot(sinacn);
                    // The point is (b×t − b×(b×t)) / (2·b·b). For a 90° turn about z followed by a
                    // shift of (1,0,0): b = (0,0,1), b×t = (0,1,0), b×(b×t) = (−1,0,0), which
                    // gives (1,1,0)/2 = (0.5,0.5,0). That point is left fixed by the motion.
                    if (Math.Abs(divisor) > double.Epsilon) {
                        //Grawe paper, Equ. 29, page 135
                        pointOn = ((sinacn.Cross(tpLeft) - sinacn.Cross(sinacn.Cross(tpLeft))) / (divisor));
                        pointOnRotationAxis = pointOn;
                        return true;
                    }                    
                }
            }
            // Every failure leaves pointOnRotationAxis at NaN, so callers must check the return
            // value first.
            pointOnRotationAxis = Vec3.NaN;
            return false;
        }

        ToothPart referenceVisualizer = null;
        /// <summary>
        /// A setting of zero or less disables the feature. Otherwise, for a non-zero customer ID,
        /// the feature key is checked once and cached. Customer ID 0 is allowed as long as nothing
        /// was cached.
        /// </summary>
        public bool IsShowRotationAxisAllowed {
            get { 
                if (DentalData.Config.ApplicationSettings.JawMovementVisualizeEstimatedRotationAxis <= 0)
                    return false;
                if (_IsShowRotationAxisAllowedByFeatureKey == null && DentalData.ApplicationSettingsProviderCAD.CustomerID != 0) {
                    _IsShowRotationAxisAllowedByFeatureKey = DentalData.Config.FeatureKeys.IsFeatureEnabled("JawMotionEstimateRotationAxis");
                }
                return _IsShowRotationAxisAllowedByFeatureKey ?? DentalData.ApplicationSettingsProviderCAD.CustomerID == 0;
            } 
        }

        /// <summary>
        /// Possible means allowed and the solver has produced results in axisSolverInfoArgs.
        /// </summary>
        public bool IsShowRotationAxisPossible {
            get {
                if (!IsShowRotationAxisAllowed)
                    return false;
                return axisSolverInfoArgs != null && axisSolverInfoArgs.Length != 0;
            }
        }

        /// <summary>
        /// This formats RMS error, minimum angle and maximum angle through a translation template.
        /// It is empty until the solver has produced results.
        /// </summary>
        public string RotationAxisInformation {
            get {
                double[] args = axisSolverInfoArgs;
                if(args != null && args.Length >= 3) {
                    return ConfigBase.Translation.StringFormat("ShowRotationAxisRMSMinMaxAngle", args[0], args[1], args[2]);
                }
                return "";
            }
        }

        /// <summary>
        /// Enabled means possible and the rotation-axis expander is open.
        /// </summary>
        public bool IsShowRotationAxisEnabled {
            get {
                if (!IsShowRotationAxisPossible || showRotationAxisExpander == null)
                    return false;
                return showRotationAxisExpander.IsExpanded;
            }
        }

        /// <summary>
        /// Only these two properties are raised. Listeners of IsShowRotationAxisEnabled are not
        /// notified from here.
        /// </summary>
        public void RaisePropertyChangedForRotationAxisInformation() {
            RaisePropertyChanged("RotationAxisInformation");
            RaisePropertyChanged("IsShowRotationAxisPossible");
        }

        public bool AbortLoadingRequested {
            get {
                return _abortLoadingRequested;
            }
        }

        /// <summary>
        /// These hold the most recent axis decomposition. applyRotationUpper_Click takes its
        /// rotation sign from lastRotationAxis.
        /// </summary>
        private double lastRotationAngle = 0;
        private Vec3 lastRotationAxis = Vec3.NaN;
        private Vec3 lastPointOnRotationAxis = Vec3.NaN;
        private bool wasDisposed = false;

        /// <summary>
        /// The finalizer calls the public Dispose. The Dispose(bool) override guards against
        /// running twice through wasDisposed.
        /// </summary>
        ~JawMovementPathControl() {
            this.Dispose();
        }

        private bool isInImprintMode = false;
        private bool _GeneratedImprint = false;
        private int _pathCountSelected = 0;


        internal ITranslationProvider TranslationProvider { get; set; } = ConfigBase.Translation;

        
        /// <summary>
        /// The movement type the control uses by default.
        /// </summary>
        private ArticulatorMovementType JawMovementPathControlActiveType = ArticulatorMovementType.LarsonsRuleHigherPoint;

        /// <summary>
        /// This stays true until the user picks a real path. Until then, cancelling a file dialog
        /// closes the window instead of leaving an empty control.
        /// </summary>
        private bool closeWhenCancelCkicked = true;
        /// <summary>
        /// -1 means not read yet. GetRenderMode fills it in once from the settings.
        /// </summary>
        private int solverMarkerRenderMode = -1;

        private ObservableCollection<ComboJawMovementPath> _movementPathListComboBox = new ObservableCollection<ComboJawMovementPath>();
        private ObservableCollection<ComboJawMovementPath> _movementPathListBox = new ObservableCollection<ComboJawMovementPath>();
        /// <summary>
        /// These three sentinel entries are reused across repopulations. Code recognizes them by
        /// reference or by the names "LoadFromFile" and "SelectUnselectAll".
        /// </summary>
        ComboJawMovementPath loadFromFileOption = new ComboJawMovementPath() { Name = "LoadFromFile" };
        ComboJawMovementPath selectUnselectAllOption = new ComboJawMovementPath() { Name = "SelectUnselectAll" };
        ComboJawMovementPath nonePathOption = new ComboJawMovementPath() { };
        /// <summary>
        /// The step saved by setAsReference_Click.
        /// </summary>
        int referenceStep = -1;

        //UI service, defaults to UIWindowsMessagingService
        internal IUIMessagingService UiMessagingService {
            // When no service was injected, every read creates a new default messaging service;
            // nothing is cached.
            get { return this._uiMessagingService ?? new UIWindowsMessagingService(); }
            set { this._uiMessagingService = value; }
        }

        private IUIMessagingService _uiMessagingService;
    }
}
