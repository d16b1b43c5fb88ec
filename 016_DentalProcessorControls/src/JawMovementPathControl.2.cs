/*
 * Loads jaw motion recordings into the current jaw, lists the movement paths they contain, and
 * lets the user step through one path while its tracked points are drawn as markers in the 3D
 * scene. LoadJawMotionFile puts the data on the jaw. PopulateDataBox then turns the data's
 * calculated paths into rows for the path combo box and the overlay list. Selecting a row assigns
 * CurrentPath, whose setter rebuilds the slider range and the markers, and slider moves and
 * ApplyJawMovementStep keep the step, the 2D visualizer and the per-step markers in line. Imprint
 * generation, removal of intersections between the jaw scans, and file drag and drop all work on
 * the same state: CurrentPath, CurrentJawMovementStep, the overlay path list and the two
 * intersection results, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;

using DentalBaseDotNet;
using DentalData;
using DentalData.Helpers;
using DentalData.SceneObjects;
using GeometryHelper;

using DentalConfig;
using DentalConfig.Utils;
using DentalGUIHelper;

using DentalHelperLib;

using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for JawMovementPathControl.xaml
    /// This class also implements IDisposable for cleaning up some of its data.
    /// MAKE SURE TO KEEP IDisposable IN MIND WHEN CALLING SOFTWARE. 
    /// </summary>
    public partial class JawMovementPathControl : IJawMovementControl, ICanDropFilesToMainWindow, INotifyPropertyChanged
    {

        #region constructors
        /// <summary>
        /// One row shared by the path combo box and the overlay list. path is null for the three
        /// special rows (none, load from file, select/unselect all), and those rows are told apart
        /// only by Name.
        /// </summary>
        public class ComboJawMovementPath : INotifyPropertyChanged
        {
            public JawMovementPath path;
            public int ID;
            /// <summary>
            /// "None" is the name the none row keeps, because nonePathOption is created without
            /// setting Name.
            /// </summary>
            private String _name = "None";
            public String Name
            {
                get
                {
                    return _name;
                }

                set
                {
                    _name = value;
                }
            }
            /// <summary>
            /// Path rows show their position name; special rows fall back to their display text.
            /// </summary>
            public String ToolTip
            {
                get
                {
                    if (path != null)
                    {
                        return "Position[" + path.PositionName+ "]";
                    }
                    return ToString();
                }
            }
            public String NameForDisplay
            {
                get
                {
                    return ToString();
                }
            }
            /// <summary>
            /// Only the two special names are looked up in the translation table; the none row and
            /// the numbered path names are shown as they are.
            /// </summary>
            public override string ToString()
            {
                if (Name == "LoadFromFile" || Name == "SelectUnselectAll")
                {
                    return DentalConfig.ConfigBase.Translation[Name];
                }
                return Name;
            }

            /// <summary>
            /// Nullable so the select/unselect-all row can show a mixed state (null) when only some
            /// paths are selected. Only this property raises PropertyChanged; changes to Name are
            /// not announced to bindings.
            /// </summary>
            public bool? _IsWPFOverlayPathSelected = false;
            public bool? IsWPFOverlayPathSelected
            {
                get
                {
                    return _IsWPFOverlayPathSelected;
                }
                set
                {
                    _IsWPFOverlayPathSelected = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsWPFOverlayPathSelected"));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// The special rows are single instances so later code can find them by reference, as in
        /// list.Remove(selectUnselectAllOption) and the comparison with
        /// MovementPathListComboBox[0].
        /// </summary>
        private ComboJawMovementPath loadFromFileOption = new ComboJawMovementPath() { Name = "LoadFromFile" };
        private ComboJawMovementPath selectUnselectAllOption = new ComboJawMovementPath() { Name = "SelectUnselectAll" };

        /// <summary>
        /// Selecting this row assigns its null path to CurrentPath, which clears the displayed path
        /// and its markers.
        /// </summary>
        private ComboJawMovementPath nonePathOption = new ComboJawMovementPath();

        private bool wasDisposed = false;
        /// <summary>
        /// While true, ApplyJawMovementStep leaves the 2D visualizer's step unchanged, so steps
        /// applied during imprint generation are not mirrored there.
        /// </summary>
        private bool isInImprintMode = false;
        DentalData.ArticulatorMovementType JawMovementPathControlActiveType = ArticulatorMovementType.JawToJawAnchoredMovement;

        /// <summary>
        /// Stays true until a row other than load-from-file is selected. While it is true,
        /// cancelling the file dialog or the file chooser requests an abort and closes the hosting
        /// window.
        /// </summary>
        bool closeWhenCancelCkicked = true;

        ~JawMovementPathControl()
        {
            Dispose();
        }
        

        private ObservableCollection<ComboJawMovementPath> _movementPathListComboBox = new ObservableCollection<ComboJawMovementPath>();
        /// <summary>
        /// The setter copies the items into the existing collection instead of replacing it, so the
        /// instance held by bindings never changes. Assigning null just empties it, and assigning a
        /// collection and then calling Insert works on that same instance.
        /// </summary>
        public ObservableCollection<ComboJawMovementPath> MovementPathListComboBox
        {
            get
            {
                return _movementPathListComboBox;
            }

            set{

                _movementPathListComboBox.Clear();
                if (value != null)
                {
                    foreach (ComboJawMovementPath i in value)
                    {
                        _movementPathListComboBox.Add(i);
                    }
                }
            }
        }

        private ObservableCollection<ComboJawMovementPath> _movementPathListBox = new ObservableCollection<ComboJawMovementPath>();
        /// <summary>
        /// Same copy-into-existing rule as MovementPathListComboBox; it holds the path rows
        /// followed by the select/unselect-all row.
        /// </summary>
        public ObservableCollection<ComboJawMovementPath> MovementPathListBox
        {
            get
            {
                return _movementPathListBox;
            }

            set
            {

                _movementPathListBox.Clear();
                if (value != null)
                {
                    foreach (ComboJawMovementPath i in value)
                    {
                        _movementPathListBox.Add(i);
                    }
                }
            }
        }


        /// <summary>
        /// Throws InvalidOperationException when the processor library reports that jaw movement
        /// paths are unsupported; otherwise it only builds the view and runs none of the jaw setup.
        /// </summary>
        public JawMovementPathControl()
        {
            if (!DentalProcessorDLL.JawMovementPathSupported)
            {
                throw new InvalidOperationException();
            }
            MovementPathListComboBox = new ObservableCollection<ComboJawMovementPath>();
            InitializeComponent();
        }

      
        /// <summary>
        /// Set-up runs in this order: the view is built (a failure is reported and shown, but
        /// construction goes on), the visual tree is configured, the control becomes its own
        /// DataContext, and then Initialize and PopulateDataBox run. The first combo item is
        /// selected here only when PopulateDataBox returned true and nothing is selected yet.
        /// </summary>
        public JawMovementPathControl(DentalData.Jaw jaw, Scene scene, bool isInWizard = false, bool initDataBox = true)
            : base(jaw, scene)
        {
            try
            {
                InitializeComponent();
                IsEnabled = !DentalData.IJawMovementControl.IsJawMovementLocked;
            }
            catch (Exception e)
            {
                DentalConfig.ErrorReporting.HandleException(e);
                SolverenMessageBox.Show(e.ToString());
            }
            IsInWizard = isInWizard;
            DentalConfig.VisualTreeConfigurator.Walk(this);
            this.DataContext = this;
            Initialize();
            if (initDataBox)
            {
                bool hasPath = PopulateDataBox(true);

                if (comboxBoxPathSelection.Items.Count > 0 && comboxBoxPathSelection.SelectedItem == null)
                {
                    if (hasPath)
                    {
                        comboxBoxPathSelection.SelectedItem = comboxBoxPathSelection.Items[0];
                    }
                }
            }
            // The device visualization checkbox appears only when the jaw has a bite decoration,
            // and it starts from the configured default.
            if (DentalProcessors.JawRegistrationProcessor.IsBiteDecorationAvailable(Jaw))
            {
                cbVisualizeDevice.Visibility = Visibility.Visible;
                cbVisualizeDevice.IsChecked = DentalData.Config.ApplicationSettings.JawMovementDefaultShowDecorationMesh;
            }
        }

        /// <summary>
        /// RemoveIntersectionsBetweenJawScanData only measures and removes intersections when this
        /// is true and the matching setting is enabled.
        /// </summary>
        private bool IsInWizard { get; set; }

        #endregion
        #region data

        /// <summary>
        /// Markers for every step of the current path: spheres plus the name labels at step 0. They
        /// are disposed by ClearMarker.
        /// </summary>
        List<ViewerObject> trackedPointsMarker = null;
        /// <summary>
        /// Red spheres for the current step only, keyed by tracked point name and rebuilt on each
        /// ApplyJawMovementStep.
        /// </summary>
        Dictionary<string, ViewerObject> currentStepMarkers = null;
        private JawMovementPath _CurrentPath = null;
                

        /// <summary>
        /// Disposes the per-step markers and empties the dictionary, but keeps the dictionary for
        /// reuse.
        /// </summary>
        private void ClearCurrentStepMarkers()
        {
            if (currentStepMarkers != null)
            {
                foreach (var pair in currentStepMarkers)
                {
                    pair.Value.Dispose();
                }
                currentStepMarkers.Clear();
            }
        }
        /// <summary>
        /// Disposes all path markers and then the per-step markers. The list is set to null and
        /// recreated on the next plot.
        /// </summary>
        private void ClearMarker()
        {
            if (trackedPointsMarker != null)
            {
                foreach (var m in trackedPointsMarker)
                {
                    m.Dispose();
                }
            }
            trackedPointsMarker = null;
            ClearCurrentStepMarkers();
        }

        /// <summary>
        /// Set when the user cancels the first file choice. The host reads it through
        /// AbortLoadingRequested, and the Loaded handler uses it to close the window.
        /// </summary>
        private bool _abortLoadingRequested = false;
        #endregion

        /// <summary>
        /// While intersection removal holds the movement lock, taking the lock does not disable the
        /// whole control, because that run disables its own list of panels; releasing the lock
        /// always re-enables it. On release, Initialize rebuilds the state, the base handler runs,
        /// the slider value is re-read, and the previous step is restored clamped to the slider
        /// range. For example, old step 250 with maximum 120 gives 120, and -1 gives 0.
        /// </summary>
        protected override void OnJawMovementLockChanged(bool lockEnabled, int old_jaw_movement_step)
        {
            if (!_removingIntersections || !lockEnabled)
            {
                IsEnabled = !lockEnabled;
            }
            if (!lockEnabled)
            {
                Initialize();
                base.OnJawMovementLockChanged(lockEnabled, old_jaw_movement_step);
                if (StepsSlider != null)
                {
                    // Called with null arguments to copy the slider value into
                    // CurrentJawMovementStep and the visualizer.
                    StepsSlider_ValueChanged(null, null);
                    if (old_jaw_movement_step >= -1)
                    {
                        StepsSlider.Value = Math.Max(Math.Min(old_jaw_movement_step, StepsSlider.Maximum), StepsSlider.Minimum);
                    }
                }
            }
            else
            {
                base.OnJawMovementLockChanged(lockEnabled, old_jaw_movement_step);
            }
        }

        #region properties
        #region current path
        
        /// <summary>
        /// The setter does its UI work only when a scene exists and no invoke is required. From any
        /// other thread it only resets the step to -1 and stores the value. The step is reset and
        /// the markers are cleared before the new path is stored, and the slider is then rebuilt
        /// for the new step count.
        /// </summary>
        public override DentalData.JawMovementPath CurrentPath
        {
            get
            {
                return _CurrentPath;
            }
            set
            {
                CurrentJawMovementStep = -1;
                _CurrentPath = null;
                if (Scene != null && !Scene.InvokeRequired)
                {
                    ClearMarker();

                    if (StepsSlider != null)
                    {
                        StepsSlider.Minimum = 0;
                        StepsSlider.Maximum = 0;
                        StepsSlider.Value = 0;
                        // A null path, or one whose Steps is null or empty, leaves the slider
                        // disabled at 0..0.
                        if (value == null || value.Steps == null || value.Steps.Count == 0)
                        {
                            StepsSlider.IsEnabled = false;
                        }
                        else
                        {
                            StepsSlider.IsEnabled = true;
                            StepsSlider.Minimum = 0;
                            // Maximum is the step count, one past the last index. With 120 steps
                            // the range is 0..120; GetTransformationMatrixForStepPosition clamps
                            // step 120 to 119, and ApplyJawMovementStep draws no red markers for
                            // it.
                            StepsSlider.Maximum = value.Steps.Count;
                        }
                    }
                }
                _CurrentPath = value;
                if (Scene != null && !Scene.InvokeRequired)
                {
                    if (StepsSlider != null)
                    {
                        StepsSlider.Value = 0;
                    }
                    if (_CurrentPath != null && _CurrentPath.Steps != null && _CurrentPath.Steps.Count > 0 && Scene != null)
                    {
                        Scene scene = Scene;

                        // Pass 0 takes the lower tracked points and passes true as the lower flag
                        // to GetTransformationAbsolute; pass 1 takes the upper ones. A side
                        // without tracked points is skipped.
                        for (int lowerOrUpper = 0; lowerOrUpper < 2; lowerOrUpper++)
                        {
                            Dictionary<string, Vec3> trackerPoints = lowerOrUpper == 0 ? _CurrentPath.TrackedPointsLower : _CurrentPath.TrackedPointsUpper;
                            if (trackerPoints == null)
                            {
                                continue;
                            }
                            //plot all
                            for (int s = 0; s < _CurrentPath.Steps.Count; s++)
                            {
                                // Each step's absolute transform places every tracked point in the
                                // scene for that step. Points with NaN or infinite coordinates are
                                // skipped.
                                var step = _CurrentPath.Steps[s];
                                var mat = _CurrentPath.GetTransformationAbsolute(s, lowerOrUpper == 0);

                                foreach (var pair in trackerPoints)
                                {
                                    var pos = pair.Value;
                                    if (pos.isNaN_Or_Infinity)
                                    {
                                        continue;
                                    }
                                    pos = mat * pos;
                                    string txt = pair.Key;

                                    Color color = JawMovementPathWPFProjection.GetColorForName(txt, scene);

                                    // Every step gets a small sphere per point, so 100 steps with
                                    // 3 lower and 3 upper points give 600 spheres. Only step 0
                                    // also gets a name label, 6 labels in that example. The color
                                    // comes from the point name, so each point's trail keeps one
                                    // color.
                                    ViewerObject sphere = scene.AddSphereMarker(pos, 0.003, color, true);

                                    if (trackedPointsMarker == null)
                                    {
                                        trackedPointsMarker = new List<ViewerObject>();
                                    }
                                    trackedPointsMarker.Add(sphere);
                                    if (s == 0)
                                    {
                                        TextObject text = scene.AddTextMarker(pos, CurrentPath.TranslateTrackPointNameForViewer(txt), 10, color);
                                        trackedPointsMarker.Add(text);
                                    }
                                }
                            }
                        }
                    }
                    // The 2D visualizer gets the new path and the step as it stands after the
                    // slider reset.
                    if (pathVisualizerWPF != null)
                    {

                        pathVisualizerWPF.Path = CurrentPath;
                        pathVisualizerWPF.CurrentStep = CurrentJawMovementStep;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Tells the host that the user cancelled the first load and that the window is closed now
        /// or will close when it loads.
        /// </summary>
        public bool AbortLoadingRequested
        {
            get
            {
                return _abortLoadingRequested;
            }
        }

        #endregion
        #region public funktions
        /// <summary>
        /// Tries to load the path from the passed file. 
        /// If not successful null is returned.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public DentalData.JawMovementData LoadJawMotionFile(string filename)
        {
            // The file name picks the parser. Names matching the first format's configured
            // wildcard filter come first, then .xml and .jawmotion files, and then any other file
            // through the general parser if that parser is licensed. Each branch checks its
            // license flag and otherwise shows a notice and leaves data null. Every failure ends
            // in the catch below, which shows the error and returns null.
            try
            {
                DentalData.JawMovementData data = null;

                if (FileUtil.IsFilenameMatchesWildcard(filename.ToLowerInvariant(), DentalData.Config.ApplicationSettings.PlanmecaFileExtensionFilter))
                {
                    if (!DentalData.Config.ApplicationSettings.PlanmecaFileParserPossible)
                    {
                        System.Windows.MessageBox.Show(ConfigBase.Translation["JawMovementFileFormatNotLicensed"]);
                    }
                    else
                    {
                        data = DentalData.JawMovementDataProvider.LoadPlanmecaFile(filename);
                        // This format gets an identity registration matrix, so its motion is used
                        // as recorded, with no mapping onto the scan.
                        data.RegistrationToScanMatrix = DentalBaseDotNet.Matrix4.Identity;
                    }
                }
                else if (filename.ToLowerInvariant().EndsWith(".xml") || filename.ToLowerInvariant().EndsWith(".jawmotion"))
                {
                    if (!DentalData.Config.ApplicationSettings.ZebrisFileParserPossible)
                    {
                        System.Windows.MessageBox.Show(ConfigBase.Translation["JawMovementFileFormatNotLicensed"]);
                    }
                    else
                    {

                        // A null result shows its own notice and returns null without the
                        // error-loading message.
                        data = DentalData.JawMovementDataProvider.LoadDentalMeasurementFile(filename);
                        if (data == null)
                        {
                            SolverenMessageBox.Show("JawMovementRegistrationMeasurementFileIsNull");
                            return null;
                        }
                        // Files that need registration require a jaw with at least one lower bite
                        // registration device part and at least one restoration preparation part,
                        // all of them registered; a null IsUnregistered counts as unregistered. A
                        // missing jaw refuses every file in this branch.
                        bool requiresRegistration = data.RequiresRegistration;

                        if (Jaw == null ||
                            requiresRegistration &&
                            (
                                Jaw.AllPartsOfTypes(ToothPartType.ArtificialBiteRegistrationDeviceLower).Count == 0 ||
                                Jaw.AllPartsOfTypes(ToothPartType.ArtificialBiteRegistrationDeviceLower).Any(p => p.IsUnregistered == null || p.IsUnregistered.Value) ||
                                Jaw.AllPartsOfTypes(ToothPartType.RestorationPreparation).Count == 0 ||
                                Jaw.AllPartsOfTypes(ToothPartType.RestorationPreparation).Any(p => p.IsUnregistered == null || p.IsUnregistered.Value)
                            )
                            )
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["JawMovementRegistrationRequiredBeforeLoadingPathes"]);
                            return null;
                        }


                        // The step is reset before the part transforms are written into the meshes
                        // below.
                        CurrentJawMovementStep = -1;

                        //First remove any trasnform to mesh
                        foreach (var p in Jaw.AllParts)
                        {
                            p.ApplyTransformationToMeshUsingJawMatrix();
                        }

                        // Stays identity unless one of the branches below finds a usable matrix.
                        Matrix4 matrix = Matrix4.Identity;

                        DentalData.JawMovementFileFormats.MovementRegisterInfo m = null;
                        List<DentalBaseDotNet.Vec3> registrationPlanePoints = null;
                        if (requiresRegistration)
                        {
                            //we need to find the transformation tha maps the original scan to the current position and apply it to the mesh
                            ToothPart jawPart = Jaw.AllPartsOfTypes(ToothPartType.RestorationPreparation)[0];

                            // The first restoration preparation part supplies the matrix stored
                            // when the bite registration was loaded, and it is then combined with
                            // that part's transform to world. A missing, zero or NaN value throws,
                            // and the catch reports the load as failed.
                            matrix = jawPart.GetMeshData_Matrix4("BiteRegisterCADMatrixOnLoad") ?? Matrix4.Zero;
                            if (matrix.isZero || matrix.isNaN_Or_Infinity)
                            {
                                throw new Exception("BiteRegisterCADMatrixOnLoad not set");
                            }
                            matrix *= jawPart.MatrixToWorld;
                            m = JawMovementHelper.ExtractMovementRegisterInfo(jawPart);
                        }
                        else
                        {
                            // Without registration, the jaw's tilt projection matrix is used when
                            // it is finite and non-zero; otherwise identity stays.
                            Matrix4 tiltMatrix = Jaw.TiltProjectMatrix;
                            if (!tiltMatrix.isNaN_Or_Infinity && !tiltMatrix.isZero)
                            {
                                matrix = tiltMatrix;
                            }
                        }

                        data.RegistrationToScanMatrix = matrix;

                        //set meta data
                        if (JawMovementHelper.IsMetadataValid(m))
                        {
                            // m is set only in the registration branch, so plane points and the
                            // coordinate system are copied only there, and only when the helper
                            // accepts them.
                            data.PlanePoints = registrationPlanePoints = m.Plane;

                            data.MovementRegisterLibraryCoordinateSystem = m.CoordinateSystem;
                        }

                        // With the debug setting on, the three registration plane points are drawn
                        // as yellow spheres labelled m1 to m3, mapped by the same matrix.
                        if (DentalData.Config.ApplicationSettings.JawMovementDebugMarkLocation)
                        {
                            if (requiresRegistration)
                            {
                                //debug stuff, just mark the necessary cooridnates into the scene
                                if (registrationPlanePoints != null && registrationPlanePoints.Count == 3)
                                {
                                    Vec3 m1 = registrationPlanePoints[0];
                                    Vec3 m2 = registrationPlanePoints[1];
                                    Vec3 m3 = registrationPlanePoints[2];
                                    Scene.AddSphereMarker(matrix * m1, 1.0, Color.Yellow, false);
                                    Scene.AddSphereMarker(matrix * m2, 1.0, Color.Yellow, false);
                                    Scene.AddSphereMarker(matrix * m3, 1.0, Color.Yellow, false);
                                    Scene.AddTextMarker(matrix * m1, "m1", 5, Color.Yellow);
                                    Scene.AddTextMarker(matrix * m2, "m2", 5, Color.Yellow);
                                    Scene.AddTextMarker(matrix * m3, "m3", 5, Color.Yellow);
                                }
                            }
                        }
                    }
                }
                else if (DentalData.Config.ApplicationSettings.ADFileParserPossible)
                {
                    // Reached for every file that matched neither check above.
                    data = DentalData.JawMovementDataProvider.LoadADFile(filename);
                }
                else
                {
                    System.Windows.MessageBox.Show(ConfigBase.Translation["JawMovementFileFormatNotLicensed"]);
                }
                // Every branch that leaves data null reaches this throw, the unlicensed ones
                // included, so the catch adds an error-loading message after any earlier notice.
                if (data == null || !data.HasData)
                {
                    throw new Exception("Invalid File");
                }

                // The old path is cleared before the jaw gets the new data. The overlay count goes
                // back to 0, which unchecks and disables the include-selected box, and the
                // select-all row is then set to unchecked.
                CurrentPath = null;
                Jaw.JawMovementData = data;

                PathCountSelected = 0;
                SynchronizeSelectOrUnselectAllPathesState();

                return data;
            }
            catch (Exception e)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + " : " + e);
            }
            return null;
        }
        #endregion

        #region eventhandlers and callbacks

        /// <summary>
        /// A null selection clears the path. The load-from-file row opens a file dialog instead of
        /// setting a path. After a successful pick the data is loaded and the lists are rebuilt,
        /// which selects a new row and re-enters this handler. Any other row becomes CurrentPath
        /// and ends the close-on-cancel behaviour.
        /// </summary>
        private void comboxBoxPathSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboJawMovementPath n = comboxBoxPathSelection.SelectedItem as ComboJawMovementPath;
            if (n == null)
            {
                CurrentPath = null;
                return;
            }

            if (n.Name != null && n.Name == "LoadFromFile")
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

                // Each filter entry has the form "label|pattern", and the entries are joined with
                // "|", which is the OpenFileDialog filter format. The all-files entry appears when
                // the general parser is licensed or when either of the two specific formats is
                // not.
                List<string> extensions = new List<string>();
                if (DentalData.Config.ApplicationSettings.ADFileParserPossible ||
                    !DentalData.Config.ApplicationSettings.ZebrisFileParserPossible ||
                    !DentalData.Config.ApplicationSettings.PlanmecaFileParserPossible)
                {
                    extensions.Add(ConfigBase.Translation["JawMovementFiles.AD"] + "|*.*");
                }

                if (DentalData.Config.ApplicationSettings.ZebrisFileParserPossible)
                {
                    extensions.Add(ConfigBase.Translation["JawMovementFiles.ZS"] + "|" + DentalData.Config.ApplicationSettings.ZebrisFileExtensionFilter);
                }

                if (DentalData.Config.ApplicationSettings.PlanmecaFileParserPossible)
                {
                    extensions.Add(ConfigBase.Translation["JawMovementFiles.PM"] + "|" + DentalData.Config.ApplicationSettings.PlanmecaFileExtensionFilter);
                }

                dialog.Filter = String.Join("|", extensions.ToArray());
                dialog.Title = ConfigBase.Translation["JawMovementPathControl.LoadFileDialogTitle"];

                // The dialog starts in the project folder when that folder exists.
                if (Jaw != null && !string.IsNullOrEmpty(Jaw.ProjectDir) && System.IO.Directory.Exists(Jaw.ProjectDir))
                {
                    dialog.InitialDirectory = Jaw.ProjectDir;
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // PopulateDataBox runs whether or not the load succeeded, and it rebuilds from
                    // whatever data the jaw holds.
                    LoadJawMotionFile(dialog.FileName);
                    PopulateDataBox();
                    return;
                }
                //if we want to close when cancel was clicked.
                if (closeWhenCancelCkicked)
                {
                    // On the first cancel the window is closed now if the control is loaded;
                    // otherwise the Loaded handler closes it.
                    _abortLoadingRequested = true;
                    if (IsLoaded)
                    {
                        CloseMe();
                    }
                    //only do this once
                    return;
                }
            }
            // Reached for normal rows, and also for a cancelled dialog once close-on-cancel is
            // off. In that second case the load row's null path clears CurrentPath.
            closeWhenCancelCkicked = false;
            CurrentPath = n.path;
        }

        /// <summary>
        /// Returns false when there is no jaw or when the user cancels the file chooser, and true
        /// otherwise. With no motion data and isInit set, auto-load may search the project folder:
        /// one match is loaded directly, and several open a chooser. The data's paths then become
        /// numbered rows. The combo box gets the none row first and the load row last, and the
        /// overlay list gets the path rows followed by the select/unselect-all row.
        /// </summary>
        public bool PopulateDataBox(bool isInit = false)
        {
            if (Jaw == null)
            {
                return false;
            }
            JawMovementData jMData = Jaw.JawMovementData;
            bool requestLoaded = true;
            if (jMData == null)
            {
                if (isInit && DentalData.Config.ApplicationSettings.AutoLoadJawMotionFiles)
                {
                    //auto discover jaw motion files
                    var jmfiles = System.IO.Directory.GetFiles(Jaw.ProjectDir, "*.jawMotion").ToList();
                    // The second format's wildcard filter is added to the search only when its own
                    // setting allows it.
                    if (DentalData.Config.ApplicationSettings.AutoLoadJawMotionFilesDetectAlsoPlanmecaFiles)
                    {
                        jmfiles.AddRange(System.IO.Directory.GetFiles(Jaw.ProjectDir, DentalData.Config.ApplicationSettings.PlanmecaFileExtensionFilter));
                    }
                    // Zero matches load nothing, so the lists below are built from no data.
                    if (jmfiles.Count() == 1)
                    {
                        jMData = LoadJawMotionFile(jmfiles.First());
                    }
                    else if (jmfiles.Count() > 1)
                    {
                        var options = jmfiles.Select((string path) => new System.IO.FileInfo(path)).ToList();
                        var optionsSettings = new MultiMessageBoxOptionsSettings<System.IO.FileInfo>(
                            "JawMovementPathControl.SelectJawMotionFileToLoad",
                            this.TryFindResource("jawMotionFileInfoTemplate") as DataTemplate,
                            options,
                            allowedOptions : new List<int>() { 0 },
                            mandatorySelection : options.FirstOrDefault()
                            );

                        var selection = MultiMessageBoxWithOptions.Show(
                            "JawMovementPathControl.SelectJawMotionFile",
                            settings: optionsSettings,
                            buttonOptions: new string[] {
                                "JawMovementPathControl.SelectJawMotionFile.Load",
                                "JawMovementPathControl.SelectJawMotionFile.LoadOther",
                                "JawMovementPathControl.SelectJawMotionFile.Cancel"
                            }
                        );

                        // Result 0 loads the chosen file, and result 1 loads nothing here. Any
                        // other result counts as cancel: close-on-cancel may close the window, and
                        // false is returned before the lists are touched.
                        if (selection.Result == 0)
                        {
                            jMData = LoadJawMotionFile(selection.SelectedOption.FullName);
                        }
                        else if (selection.Result == 1)
                        {
                            //cannot do anything here from here
                        }
                        else
                        {
                            requestLoaded = false;
                            if (closeWhenCancelCkicked)
                            {
                                _abortLoadingRequested = true;
                                if (IsLoaded)
                                {
                                    CloseMe();
                                }
                            }
                            return false;
                        }
                    }

                }

            }

            // CalculatePathes runs on every call, so the rows are always rebuilt from the data.
            var pathes = jMData == null ? null : jMData.CalculatePathes();


            List<ComboJawMovementPath> combo = new List<ComboJawMovementPath>();

            if (pathes != null && pathes.Count > 0)
            {
                // IDs are zero-based and names one-based, with any non-blank path name appended.
                // For example, the second path named Protrusion is shown as 2: "Protrusion".
                int i = 0;
                foreach (var p in pathes)
                {
                    ComboJawMovementPath n = new ComboJawMovementPath();
                    n.ID = i;
                    n.Name = (i + 1).ToString();
                    if (p.Name != null && p.Name.Trim() != "")
                    {
                        n.Name = n.Name + ": \"" + p.Name + "\"";
                    }
                    n.path = p;
                    combo.Add(n);
                    i++;
                }

                // The none row is added only when paths exist.
                MovementPathListComboBox = new ObservableCollection<ComboJawMovementPath>(combo);
                MovementPathListComboBox.Insert(0, nonePathOption);
                // Intersection removal is queued on the dispatcher instead of awaited, so it runs
                // after this method returns. A user break during it is swallowed.
                Dispatcher.BeginInvoke(async () =>
                {
                    try
                    {
                        await RemoveIntersectionsBetweenJawScanData();
                    }
                    catch (UserBreakException)
                    {
                    }
                });


            }


            // Added on every call, after the path rows, or on its own when there are none.
            MovementPathListComboBox.Add(loadFromFileOption);


            //make sure we select something
            if (MovementPathListComboBox[0] != loadFromFileOption || requestLoaded)
            {
                // requestLoaded is still true whenever this point is reached, because the cancel
                // case returns earlier, so index 0 is selected. That is the none row when paths
                // exist; at start-up with no data it is the load row, whose selection opens the
                // file dialog.
                comboxBoxPathSelection.SelectedIndex = 0;
            }

            // Overlay selection starts empty each time, and the visualizer's overlay list is
            // dropped.
            MovementPathListBox = new ObservableCollection<ComboJawMovementPath>(combo);
            MovementPathListBox.Add(selectUnselectAllOption);
            pathVisualizerWPF.OverlayPathes = null;

            // With the include-all setting, every path is pre-selected as an overlay and the
            // include-selected box is checked.
            if (DentalData.Config.ApplicationSettings.JawMovementControlImprintGenerationIncludeAllByDefault &&
                pathes != null && pathes.Count > 0)
            {
                SelectOrUnselectAllPathes(true);
                checkBoxImprintIncludeSelected.IsChecked = true;
            }

            return requestLoaded;
        }
        /// <summary>
        /// After the base applies the step, the 2D visualizer follows unless an imprint is being
        /// generated or the call comes from another thread. The red per-step markers are then
        /// rebuilt: one sphere of size 0.01 per finite tracked point, placed with this step's
        /// absolute transform, on both sides. This happens only when the step is a valid index into
        /// the current path.
        /// </summary>
        public override void ApplyJawMovementStep(int targetPosition)
        {
            base.ApplyJawMovementStep(targetPosition);

            if (!isInImprintMode && pathVisualizerWPF != null && Dispatcher.CheckAccess())
            {
                pathVisualizerWPF.CurrentStep = CurrentJawMovementStep;
            }

            ClearCurrentStepMarkers();

            if (Scene != null && CurrentJawMovementStep >= 0 && _CurrentPath != null && _CurrentPath.Steps.Count > CurrentJawMovementStep)
            {
                if (currentStepMarkers == null)
                {
                    currentStepMarkers = new Dictionary<string, ViewerObject>();
                }

                for (int lowerOrUpper = 0; lowerOrUpper < 2; lowerOrUpper++)
                {
                    Dictionary<string, Vec3> trackerPoints = lowerOrUpper == 0 ? _CurrentPath.TrackedPointsLower : _CurrentPath.TrackedPointsUpper;
                    if (trackerPoints == null)
                    {
                        continue;
                    }

                    var pathIndex = CurrentJawMovementStep;
                    var step = _CurrentPath.Steps[pathIndex];
                    var mat = _CurrentPath.GetTransformationAbsolute(pathIndex, lowerOrUpper == 0);

                    foreach (var pair in trackerPoints)
                    {
                        var pos = pair.Value;
                        if (pos.isNaN_Or_Infinity)
                        {
                            continue;
                        }
                        pos = mat * pos;
                        ViewerObject sphere = Scene.AddSphereMarker(pos, 0.01, Color.Red, true);
                        currentStepMarkers[pair.Key] = sphere;
                    }
                }
            }
        }

        /// <summary>
        /// Brings the control to a known state: no upper/lower restriction, enabled unless movement
        /// is locked, and step 0 when enabled or -1 when locked.
        /// </summary>
        private void Initialize()
        {
            Jaw jaw = Jaw;
            if (jaw == null)
            {
                return;
            }
            RestrictMoveToUpperOrLower = null;


            IsEnabled = !DentalData.IJawMovementControl.IsJawMovementLocked;

            if (IsEnabled)
            {
                CurrentJawMovementStep = 0;
            }
            else
            {
                CurrentJawMovementStep = -1;
            }

            // Setting the path to null and back forces the setter to clear and redraw the markers
            // and the slider for the same path.
            var p = CurrentPath;
            CurrentPath = null;
            CurrentPath = p;
            // The show-imprint box becomes visible when any stored movement result already has
            // imprint triangles.
            if (checkBoxShowImprint != null &&
                DentalData.Config.ApplicationSettings.JawMovementAllowShowImprint &&
                Jaw != null && Jaw.ArticulatorResults != null)
            {
                
                //are there already imprints?
                var all = ArticulatorMovementTypeCollection.JawMovementPathData.Where(t => Jaw.ArticulatorResults.ContainsKey(t)).ToList();
                foreach (var mtype in all)
                {
                    var r = Jaw.ArticulatorResults[mtype];
                    if(r!= null && r.DynamicImprintRangeImage.TriangleCount > 0)
                    {
                        // on
                        checkBoxShowImprint.Visibility = Visibility.Visible;
                        if (r.DynamicImprintRangeImage.Visible && r.DynamicImprintRangeImage.IsAddedToViewer)
                        {
                            // The Checked handler is detached while the box is ticked, so showing
                            // an imprint that is already in the viewer does not run
                            // ShowOrHideImprint again.
                            checkBoxShowImprint.Checked -= checkBoxShowImprint_CheckedUnchecked;
                            checkBoxShowImprint.IsChecked = true;
                            checkBoxShowImprint.Checked += checkBoxShowImprint_CheckedUnchecked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the slider value into the step, truncating it to int. It does nothing without a
        /// jaw or a path.
        /// </summary>
        private void StepsSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (Jaw == null || CurrentPath == null)
            {
                return;
            }
            CurrentJawMovementStep = (int)StepsSlider.Value;
            if (pathVisualizerWPF != null)
            {
                pathVisualizerWPF.CurrentStep = CurrentJawMovementStep;
            }
        }


        #endregion
        /// <summary>
        /// Runs once, because later calls see wasDisposed. It resets the step and the path first,
        /// and clears imprint meshes only when disposing is true and the auto-clear setting is on.
        /// It then disposes the markers and both intersection results before calling the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!wasDisposed)
            {
                wasDisposed = true;
                
                repeatManuallyControl_UnLoaded();
                if (disposing)
                {
                    if (DentalData.Config.ApplicationSettings.JawMovementAutoClearImprintOnClose)
                    {
                        ClearImprintMeshes();
                    }
                }
                if (CurrentPath != null)
                {
                    CurrentPath = null;
                }
                ClearMarker();

                if (_intersectionRemovalResult != null)
                {
                    _intersectionRemovalResult.Dispose();
                    _intersectionRemovalResult = null;
                }

                if(_intersectionRemovalSimulationResult != null)
                {
                    _intersectionRemovalSimulationResult.Dispose();
                    _intersectionRemovalSimulationResult = null;
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Sets the step to -1 before clearing the path, the same order the CurrentPath setter
        /// uses.
        /// </summary>
        private void repeatManuallyControl_UnLoaded()
        {
            CurrentJawMovementStep = -1;
            CurrentPath = null;
        }


        /// <summary>
        /// get the resulting transform in eathmm of the 3 dimensions jaw motion steps
        /// </summary>
        /// <param name="targetStepPosition"></param>
        /// <returns></returns>
        #region jaw movement steps
        public override Matrix4 GetTransformationMatrixForStepPosition(int targetStepPosition, bool lowerJaw)
        {
            // Returns identity for both jaws when there is no jaw, no path, no steps or a negative
            // step. Steps past the end use the last one, so step 120 of 120 uses index 119. up is
            // computed with the second argument true, the flag the marker code passes for lower
            // tracked points, and it is returned for lowerJaw true; down is returned for false.
            Matrix4 up = Matrix4.Identity;
            Matrix4 down = Matrix4.Identity;

            if (Jaw != null && CurrentPath != null && targetStepPosition >= 0 &&
                CurrentPath.Steps != null && CurrentPath.Steps.Count > 0)
            {
                if (targetStepPosition >= CurrentPath.Steps.Count)
                {
                    targetStepPosition = CurrentPath.Steps.Count - 1;
                }
                //these matrices represent the transitions of the center of the 3D device (or the point to which a matrix has belonged).
                up = CurrentPath.GetTransformationAbsolute(targetStepPosition, true, true);
                down = CurrentPath.GetTransformationAbsolute(targetStepPosition, false, true);
            }

            if (!lowerJaw)
            {
                return down;
            }
            return up;
        }

        #endregion

        /// <summary>
        /// The paths are the current one plus every overlay path when include-selected is checked.
        /// If that gives none, a dialog lists all path rows except the select-all row for multiple
        /// selection: use the selected ones, use all, or cancel and return. Reconstructions are
        /// included only after a yes. The current path and step are saved and restored in finally.
        /// </summary>
        private async void buttonGenerateImprint_Click(object sender, RoutedEventArgs e)
        {
            List<JawMovementPath> pathes = new List<JawMovementPath>();
            if (CurrentPath != null)
            {
                pathes.Add(CurrentPath);
            }
            if (checkBoxImprintIncludeSelected.IsChecked.GetValueOrDefault() && pathVisualizerWPF.OverlayPathes != null)
            {
                foreach (var p in pathVisualizerWPF.OverlayPathes)
                {
                    pathes.Add(p);
                }
            }

            if (pathes.Count == 0)
            {
                var list = MovementPathListBox.ToList();
                list.Remove(selectUnselectAllOption);
                MultiMessageBoxOptionsSettings<ComboJawMovementPath> settings = new MultiMessageBoxOptionsSettings<ComboJawMovementPath>(
                    "JawMovementNoPathSelected.PathList",
                    this.TryFindResource("DataTemplatePathForImprint") as DataTemplate,
                    list,
                    allowedOptions: new List<int>() { 0 }
                    );

                settings.AllowMultipleSelection = true;
                settings.DisableButtonRequiringUserSelectionWhenNoSelection = true;

                var selection = MultiMessageBoxWithOptions.Show(
                    "JawMovementNoPathSelected",
                    settings: settings,
                    buttonOptions: new string[] {
                        "JawMovementNoPathSelected.UseSelected",
                        "JawMovementNoPathSelected.UseAll",
                        "JawMovementNoPathSelected.Cancel"
                    }
                );

                switch (selection.Result)
                {
                    case 0:
                        //use selected
                        pathes = selection.SelectedOptions.Select(i => i.path).ToList();
                        break;
                    case 1:
                        //use all
                        pathes = list.Select(i => i.path).ToList();
                        break;
                    default:
                        return;
                }
            }


            bool includeRecos = false;
            //do the same thing if it is available for our teeth
            if (Jaw.AllPartsOfTypes(ToothPartTypeCollection.Reconstructions).Count > 0)
            {
                if (SolverenMessageBox.Show(ConfigBase.Translation["IncludeReconstructionsForImprintQuestion"], ConfigBase.Translation["GenerateImprint"], MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    includeRecos = true;
                }
                else
                {
                    includeRecos = false;
                }
            }

            List<Tooth> ignoreRecoTeeth = null;

            //backup jaw motion stuff. We do this to save time, since this ways we do not have to generate the pathes 
            var jawBackup = CurrentPath;
            var stepBackup = CurrentJawMovementStep;
            bool userBreak = false;

            try
            {
                // Set before any work, so steps applied during generation do not move the 2D
                // visualizer.
                isInImprintMode = true;
                // Context menus stay disabled, and an hourglass shows, until the using blocks end.
                using (var ctxLock = new Viewer.ContextMenusDisabledLock(Scene))
                {
                    IsEnabled = false;

                    bool error = false;

                    using (var hdg = new DentalBaseDotNet.HourGlassHolder())
                    {

                        // Any imprint on display is hidden before a new one is generated.
                        if(checkBoxShowImprint.IsChecked ?? false)
                        {
                            await ShowOrHideImprint(false);
                        }

                        try
                        {
                            // A setting chooses the mode: run the call synchronously through a
                            // helper that avoids the Windows hang detection, or run it
                            // asynchronously with a progress overlay and watchdog. In the
                            // asynchronous mode a GPU hint is appended to the label when GPU
                            // generation is enabled and the scene supports it.
                            if (!DentalData.Config.ApplicationSettings.JawMovementGenerateImprintAsync)
                            {
                                // we are already running in a thread here. This ways the computer does not hang.
                                Action test = () =>
                                {
                                    if (!DentalProcessors.ArticulatorProcessor.GenerateJawMovementImprint(Jaw, this, pathes, includeRecos, ignoreRecoTeeth))
                                    {
                                        error = true;
                                    }
                                };
                                DentalBaseDotNet.ThreadPowerAcquiration.RunThisFunctionAvoidWindowsHangDetection(test);

                            }
                            else
                            {
                                var aw = new AsyncAwaitHelper(Dispatcher);
                                try
                                {
                                    Window owner = Window.GetWindow(this);
                                    IsEnabled = false;
                                    string specialInfo = "";
                                    bool gpuAvail = DentalData.Config.ApplicationSettings.JawMovement_ImprintGenerationOnGPU && DentalData.Config.ApplicationSettings.RangeImageGPU && Scene != null && Scene.RangeImageGPURendererSupported;
                                    if (gpuAvail)
                                    {
                                        var gputoolt = ConfigBase.Translation["JawMovement_ImprintGenerationOnGPUShortHint"];
                                        if (!string.IsNullOrWhiteSpace(gputoolt))
                                        {
                                            specialInfo = specialInfo + " (" + gputoolt + ")";
                                        }
                                    }

                                    aw.ShowHourGlass(owner, true, ConfigBase.Translation["VirtualJawImprints"] + specialInfo, true, true, true);
                                    var result = await aw.callFuncAsync(() => DentalProcessors.ArticulatorProcessor.GenerateJawMovementImprint(Jaw, this, pathes, includeRecos, ignoreRecoTeeth, aw._watchDog));
                                    if (!result)
                                    {
                                        error = true;
                                    }
                                }
                                catch (UserBreakException)
                                {
                                    //user break was handled.
                                    error = true;
                                    // The user break is rethrown, so the outer catch marks it as
                                    // such and skips the error dialog.
                                    throw;
                                }
                                finally
                                {
                                    IsEnabled = true;
                                    if (aw != null)
                                    {
                                        aw.Dispose();
                                    }
                                }
                            }

                            // On success the new imprint is shown if the box is ticked. The box
                            // becomes visible whenever the setting allows it, even when the
                            // generator returned false.
                            if (!error)
                            {
                                //Show the IMprint we created
                                if (checkBoxShowImprint.IsChecked ?? false)
                                {
                                    await ShowOrHideImprint(true);
                                    
                                }
                            }
                            if (DentalData.Config.ApplicationSettings.JawMovementAllowShowImprint)
                            {
                                checkBoxShowImprint.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                        catch (UserBreakException)
                        {
                            error = true;
                            userBreak = true;
                            //cancel
                        }
                        catch (Exception ex)
                        {
                            error = true;
                            // A user break wrapped as an inner exception is treated like a direct
                            // one; any other exception is reported.
                            if (ex.InnerException is UserBreakException)
                            {
                                //user break
                                userBreak = true;
                            }
                            else
                            {
                                DentalConfig.ErrorReporting.HandleException(ex, allowRetryContinue: false);
                            }
                        }

                        // After any failure the imprint is hidden again.
                        if (error)
                        {
                            await ShowOrHideImprint(false);
                        }
                    }

                    // Only real errors show the dialog. A user break instead sets GeneratedImprint
                    // to true, which raises GeneratedImprintChanged.
                    if (error)
                    {
                        if (!userBreak)
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["ErrorGeneratingImprint"], DentalConfig.ConfigBase.Translation["GenerateImprint"], MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            GeneratedImprint = true;
                        }
                    }
                }
            }
            finally
            {
                isInImprintMode = false;
                IsEnabled = true;
                //restore jaw motion stuff 
                CurrentPath = jawBackup;
                // Restored after the path, because the CurrentPath setter resets the step to -1.
                CurrentJawMovementStep = stepBackup;
            }

        }

        #region GeneratedOrgImprintStateChanged
        /// <summary>
        /// Raised on every assignment of GeneratedImprint, even when the value does not change.
        /// </summary>
        public event EventHandler<bool> GeneratedImprintChanged;
        private bool _GeneratedImprint = false;
        public bool GeneratedImprint
        {
            get
            {
                return _GeneratedImprint;
            }

            set
            {
                _GeneratedImprint = value;
                if (GeneratedImprintChanged != null)
                {
                    GeneratedImprintChanged(this, value);
                }
            }
        }
        private int _pathCountSelected = 0;
        /// <summary>
        /// Number of overlay paths selected. 0 unchecks and disables the include-selected box; any
        /// other value enables it without ticking it.
        /// </summary>
        public int PathCountSelected
        {
            get
            {
               return _pathCountSelected;
            }
            set
            {
                _pathCountSelected = value;
                if(value == 0)
                {
                    checkBoxImprintIncludeSelected.IsChecked = false;
                    checkBoxImprintIncludeSelected.IsEnabled = false;
                }
                else
                {
                    checkBoxImprintIncludeSelected.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// The checkbox's Tag holds the row. The select-all row applies its checked state to every
        /// path and ignores the indeterminate state. A path row uses the row's
        /// IsWPFOverlayPathSelected, not the checkbox, to add or remove its path and move the count
        /// by one. The visualizer then redraws under an hourglass, and the select-all state is
        /// synced.
        /// </summary>
        private void WPFOverlay_CheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            var i = chk.Tag as ComboJawMovementPath;
            if(i == null)
            {
                return;
            }
            if(pathVisualizerWPF.OverlayPathes == null)
            {
                pathVisualizerWPF.OverlayPathes = new List<JawMovementPath>();
            }
            if ("SelectUnselectAll".Equals(i.Name))
            {
                // True only when checked; unchecked becomes false.
                bool selectAll = chk.IsChecked == true ? chk.IsChecked.Value : false;
                if (chk.IsChecked.HasValue)
                {
                    SelectOrUnselectAllPathes(selectAll);
                }
            }
            else if(i.IsWPFOverlayPathSelected == true)
            {
                pathVisualizerWPF.OverlayPathes.Add(i.path);
                PathCountSelected++;
            }
            else
            {
                pathVisualizerWPF.OverlayPathes.Remove(i.path);
                PathCountSelected--;
            }
            using (new DentalBaseDotNet.HourGlassHolder())
            {
                pathVisualizerWPF.UpdateVisuals();
            }
            SynchronizeSelectOrUnselectAllPathesState();
        }

        /// <summary>
        /// Sets the select-all row to unchecked at 0, to checked when every path is selected, and
        /// to mixed otherwise. The combo box holds the none row, the paths and the load row, so
        /// Items.Count - 3 is one less than the path count. With 4 paths, 6 - 3 = 3, so a count of
        /// 4 means all are selected.
        /// </summary>
        private void SynchronizeSelectOrUnselectAllPathesState()
        {
            if (PathCountSelected == 0)
            {
                selectUnselectAllOption.IsWPFOverlayPathSelected = false;
            }
            else
            {
                if (PathCountSelected > comboxBoxPathSelection.Items.Count - 3)
                {
                    //all set
                    selectUnselectAllOption.IsWPFOverlayPathSelected = true;
                }
                else
                {
                    //not all set
                    selectUnselectAllOption.IsWPFOverlayPathSelected = null;
                }
            }
        }

        /// <summary>
        /// Sets each path row's flag and adds or removes its path in the overlay list. Paths
        /// already present are not added again, so a repeated select-all adds no duplicates. The
        /// select-all row is forced to the same state. The count becomes the selector's item count
        /// minus one for the select-all row, so 4 path rows plus that row give 5 - 1 = 4;
        /// unselecting sets it to 0.
        /// </summary>
        private void SelectOrUnselectAllPathes(bool trueIfSelectAllFalseOtherwise)
        {
            if (pathVisualizerWPF.OverlayPathes == null)
            {
                pathVisualizerWPF.OverlayPathes = new List<JawMovementPath>();
            }
            foreach (var a in pathVisualizerOverlaySelector.Items)
            {
                ComboJawMovementPath i = a as ComboJawMovementPath;
                if (i != null && i.path != null)
                {
                    i.IsWPFOverlayPathSelected = trueIfSelectAllFalseOtherwise;
                    if (trueIfSelectAllFalseOtherwise)
                    {
                        if (!pathVisualizerWPF.OverlayPathes.Contains(i.path))
                        {
                            pathVisualizerWPF.OverlayPathes.Add(i.path);
                        }
                    }
                    else
                    {
                        pathVisualizerWPF.OverlayPathes.Remove(i.path);
                    }
                }
                if ("SelectUnselectAll".Equals(i.Name))
                {
                    if (i.IsWPFOverlayPathSelected == null || i.IsWPFOverlayPathSelected.Value != trueIfSelectAllFalseOtherwise)
                    {
                        i.IsWPFOverlayPathSelected = trueIfSelectAllFalseOtherwise;
                    }
                }
            }
            if (trueIfSelectAllFalseOtherwise)
            {
                PathCountSelected = pathVisualizerOverlaySelector.Items.Count - 1;
            }
            else
            {
                PathCountSelected = 0;
            }

        }

        #endregion

        private void checkBoxImprintIncludeSelected_Checked(object sender, RoutedEventArgs e)
        {
            //make sure the ovlerlay selection is vsible
            expanderInspect2d.IsExpanded = true;
        }

        /// <summary>
        /// If a step is active, it is set to -1 before the decoration is toggled and set back
        /// afterwards, so the old step is applied again with the new setting. At -1 nothing is
        /// moved.
        /// </summary>
        private void cbVisualizeDevice_CheckedChanged(object sender, RoutedEventArgs e)
        {
            int oldStep = CurrentJawMovementStep;
            if (oldStep >= 0)
            {
                CurrentJawMovementStep = -1;
            }
            JawRegistrationProcessor.SetBiteDecorationEnabled(Jaw, cbVisualizeDevice.IsChecked.GetValueOrDefault(false));
            if (oldStep != CurrentJawMovementStep)
            {
                CurrentJawMovementStep = oldStep;
            }
        }


        /// <summary>
        /// Follows the checkbox; unticked or indeterminate hides the imprint.
        /// </summary>
        private async void checkBoxShowImprint_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            await ShowOrHideImprint(checkBoxShowImprint.IsChecked ?? false);
        }

        /// <summary>
        /// For each movement type with a stored result, clears its imprint mesh and its visibility
        /// group name. The result objects stay in ArticulatorResults.
        /// </summary>
        private void ClearImprintMeshes()
        {
            if (Jaw != null && Jaw.ArticulatorResults != null)
            {
                using (var hg = new DentalGUIHelper.HourGlassHolder())
                {
                    foreach (ArticulatorMovementType mType in DentalData.ArticulatorMovementTypeCollection.JawMovementPathData)
                    {
                        if (Jaw.ArticulatorResults.ContainsKey(mType))
                        {
                            var r = Jaw.ArticulatorResults[mType];
                            if (r != null && r.DynamicImprintRangeImage != null)
                            {
                                r.DynamicImprintRangeImage.ClearMesh();
                                r.DynamicImprintRangeImage.VisibilityGroupName = null;
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Shows or hides the imprints of every movement type with a stored result. The control is
        /// disabled during the call, and a progress overlay appears only when showing. Returns
        /// false when the processor reports no imprints, and true otherwise, including with no jaw
        /// or no results and after a user break. A user break while showing hides everything again.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ShowOrHideImprint(bool show)
        {
            if (Jaw != null && Jaw.ArticulatorResults != null)
            {
                List<ArticulatorMovementType> all = ArticulatorMovementTypeCollection.JawMovementPathData.Where(t => Jaw.ArticulatorResults.ContainsKey(t)).ToList();

                using (var hg = new DentalGUIHelper.HourGlassHolder())
                {
                    Window owner = Window.GetWindow(this);

                    //if one stops preview we should release the lock
                    using (var aw = new AsyncAwaitHelper(Dispatcher))
                    {
                        try
                        {

                            //at the moment this disables the manual slider in the movement path control
                            //what if we just close out the down imprint, but not nessecarily the up imrpint?
                            //this would also allow us to show both imprints which would be fine.

                            IsEnabled = false;

                            if (show)
                            {
                                aw.ShowHourGlass(owner, true, ConfigBase.Translation["VirtualJawImprints"], true, false, null);
                            }

                            
                            var result = await aw.callFuncAsync(() =>
                            {
                                var mresult = ArticulatorProcessorControl.ShowHideArticulatorVirtualImprint(Scene, Jaw, show, all, aw._watchDog); 
                                return mresult != null && mresult.Count > 0;
                            });

                            if (!result)
                            {
                                return false;
                            }

                            return true;
                            
                        }
                        catch (UserBreakException)
                        {
                            
                            if (show)
                            {

                                ArticulatorProcessorControl.ShowHideArticulatorVirtualImprint(Scene, Jaw, false, null, null);
                               
                            }
                        }
                        finally
                        {
                            IsEnabled = true;
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Result of the measuring pass. While it is non-null,
        /// RemoveIntersectionsBetweenJawScanData does nothing, so removal runs once until the undo
        /// or again buttons clear it.
        /// </summary>
        private DentalProcessors.RemoveIntersectionsBetweenJawScanData_Result _intersectionRemovalSimulationResult = null;
        /// <summary>
        /// Result of the pass that really deforms the meshes; the undo button reverts it.
        /// </summary>
        private DentalProcessors.RemoveIntersectionsBetweenJawScanData_Result _intersectionRemovalResult = null;
        /// <summary>
        /// True while removal runs. It keeps OnJawMovementLockChanged from disabling the control
        /// when the lock is taken.
        /// </summary>
        private bool _removingIntersections = false;
        /// <summary>
        /// Holds a movement lock and the helper's UI for the whole run: the info panel is hidden
        /// and the listed panels are disabled. Only in the wizard, and with the setting on, a
        /// simulation measures the maximum intrusion, and null counts as 0. When the value lies
        /// strictly between the low and high limits, the meshes are deformed for real and the scan
        /// parts store a backup. Outside that range nothing changes, and above the high limit a
        /// warning and the simulation's markers are shown.
        /// </summary>
        private async Task RemoveIntersectionsBetweenJawScanData()
        {
            if (_intersectionRemovalSimulationResult == null)
            {
                _removingIntersections = true;
                using (var aw = new AsyncAwaitHelper(Dispatcher))
                {
                    using (new JawMovementLock())
                    {
                        try
                        {
                            try
                            {
                                aw.HelperControl = removeIntersectionsAsyncAwaitHelperControl;
                                aw.HideTheseControlsWhileRunning = new List<FrameworkElement>() { removeIntersectionsInfoPanel };
                                aw.DisableTheseControlsWhileRunning = new List<FrameworkElement>()
                                    { moveTypePanel, sliderPanel, imprintPanel, showRotationAxisExpander, expanderInspect2d};

                                //there may be intersections, find them, remove them create a new result
                                if (DentalData.Config.ApplicationSettings.JawMovementPathControlRemovesIntersectionsInWizard && IsInWizard)
                                {
                                    RemoveIntersectionsGroupVisible = true;
                                    aw.WatchDog.MainStepLabel = ConfigBase.Translation["JawMovementPathControl.CheckIntersections"];
                                    _intersectionRemovalSimulationResult = await aw.callFuncAsync(() => DentalProcessors.ArticulatorProcessor.RemoveIntersectionsBetweenJawScanData(Jaw, true, true, false, aw.WatchDog));

                                    // With a low limit of 0.05 and a high limit of 1.0, an
                                    // intrusion of 0.3 goes on to removal, while 0.05 and 1.0
                                    // themselves do not.
                                    var intrusion = _intersectionRemovalSimulationResult.IntersectionMaxDeformation ?? 0;


                                    //min intrusion must be bigger than this

                                    if (intrusion > DentalData.Config.ApplicationSettings.JawMotionRemoveIntersectionsFromJawsIgnoreTooLowValue && intrusion < DentalData.Config.ApplicationSettings.JawMotionRemoveIntersectionsFromJawsIgnoreTooHighValue)
                                    {
                                        aw.WatchDog.MainStepLabel = DentalConfig.ConfigBase.Translation["JawMovementPathControl.RemoveIntersections"];
                                        _intersectionRemovalResult = await aw.callFuncAsync(() => DentalProcessors.ArticulatorProcessor.RemoveIntersectionsBetweenJawScanData(Jaw, false, false, false, aw.WatchDog));

                                        var result = _intersectionRemovalResult;

                                        foreach (var part in Jaw.AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw))
                                        {
                                            part.Backup_StoreData(true);
                                        }

                                        //if all is good keep it, otherwise throw it away

                                        //hard to say what "all good" is. Based on the provided parameters. 
                                        //It is ok if the algorithm was not able to magically remove all intrusions, but it can't be too bad
                                        double failedIgnoreDistance = Math.Max(DentalData.Config.ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValue, DentalData.Config.ApplicationSettings.ThresholdDistanceBetweenJaws);


                                        // The allowed leftover is the larger of two settings, so
                                        // 0.05 and 0.1 give 0.1. A failed removal whose remaining
                                        // distance exceeds it shows both distances and markers on
                                        // both sides; otherwise a success text with the maximum
                                        // deformation is shown.
                                        if (!result.SimulationOnly && !result.IntersectionRemovalSuccess.GetValueOrDefault(false) && (result.IntersectionRemovalFailedRemainingDistance.HasValue && result.IntersectionRemovalFailedRemainingDistance.Value > failedIgnoreDistance))
                                        {
                                            removeIntersectionsInfo.Text = DentalConfig.ConfigBase.Translation.StringFormat("JawMovementPathControl.JawIntrusionDistanceRemovalIfErrorRemaining", DentalConfig.UserInputFloat.ToString(result.IntersectionMaxDeformation.Value, 2, false), DentalConfig.UserInputFloat.ToString(result.IntersectionRemovalFailedRemainingDistance.Value, 2, false));
                                            RemoveIntersectionsGroupVisible = true;
                                            result.CreateIntersectionMarker(Jaw.SceneOfFirstPart, true);
                                            result.CreateIntersectionMarker(Jaw.SceneOfFirstPart, false);
                                        }
                                        else if (!result.SimulationOnly)
                                        {
                                            //if success we do not need to show the markers
                                            removeIntersectionsInfo.Text = DentalConfig.ConfigBase.Translation.StringFormat("JawMovementPathControl.JawIntrusionDistanceRemovalOnSuccess", DentalConfig.UserInputFloat.ToString(result.IntersectionMaxDeformation.Value, 2, false));
                                            RemoveIntersectionsGroupVisible = true;
                                        }
                                    }
                                    else
                                    {
                                        // Values at or above the high limit warn and keep the
                                        // simulation's markers. Values at or below the low limit
                                        // just hide the group.
                                        if (intrusion >= DentalData.Config.ApplicationSettings.JawMotionRemoveIntersectionsFromJawsIgnoreTooHighValue)
                                        {
                                            SolverenNotification.Show(ConfigBase.Translation.StringFormat("JawMovementPathControl.RemoveIntersections.TooExtreme", DentalConfig.UserInputFloat.ToString(_intersectionRemovalSimulationResult.IntersectionMaxDeformation.Value, 2, false)),
                                            ConfigBase.Translation["JawMovementPathControl.RemoveIntersections.TooExtreme.Title"],
                                            System.Windows.MessageBoxImage.Warning, true);
                                            RemoveIntersectionsGroupVisible = false;
                                            _intersectionRemovalSimulationResult.CreateIntersectionMarker(Jaw.SceneOfFirstPart, true);
                                            _intersectionRemovalSimulationResult.CreateIntersectionMarker(Jaw.SceneOfFirstPart, false);
                                        }
                                        else
                                        {
                                            RemoveIntersectionsGroupVisible = false;
                                        }
                                    }
                                }
                                // Shown whenever the run ends without a user break, including runs
                                // that changed nothing or skipped the wizard check.
                                removeIntersectionsAppliedPanel.Visibility = Visibility.Visible;
                                removeIntersectionsCanceledPanel.Visibility = Visibility.Collapsed;
                            }
                            catch (UserBreakException)
                            {
                                removeIntersectionsCanceledPanel.Visibility = Visibility.Visible;
                                removeIntersectionsAppliedPanel.Visibility = Visibility.Collapsed;
                            }
                        }
                        finally
                        {
                            // UI updates are skipped once the control is disposed. When markers
                            // exist, the distance checkbox is cleared and the markers are hidden;
                            // with none, the box is ticked.
                            if(!wasDisposed)
                            {
                                RaisePropertyChanged("IntersectionMarkersExisting");
                                cb_anatomicDistanceFalseColorBar.IsChecked = !IntersectionMarkersExisting;
                                anatomicDistanceFalseColorBar.MaxValue = DentalData.Config.ApplicationSettings.ArticulatorSupportRemoveIntersectionsMaxDistanceVisualization;
                                ToggleIntersectionMarkers(!IntersectionMarkersExisting);
                                _removingIntersections = false;
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Reverts the mesh deformations and drops both results. Because the simulation result
        /// becomes null, the next run measures again.
        /// </summary>
        private void UndoRemoveScandataIntersections_Click(object sender, RoutedEventArgs e)
        {
            if (_intersectionRemovalResult != null)
            {
                _intersectionRemovalResult.UndoDeformationsOnMeshes();
                _intersectionRemovalResult.Dispose();
                _intersectionRemovalResult = null;
            }
            if (_intersectionRemovalSimulationResult != null)
            {
                _intersectionRemovalSimulationResult = null;
            }
            removeIntersectionsCanceledPanel.Visibility = Visibility.Visible;
            removeIntersectionsAppliedPanel.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Disposes both results and reruns from the measuring pass, under a new movement lock.
        /// </summary>
        private async void RemoveScandataIntersectionsAgain_Click(object sender, RoutedEventArgs e)
        {
            if (_intersectionRemovalResult != null)
            {
                _intersectionRemovalResult.Dispose();
                _intersectionRemovalResult = null;
            }

            if (_intersectionRemovalSimulationResult != null)
            {
                _intersectionRemovalSimulationResult.Dispose();
                _intersectionRemovalSimulationResult = null;
            }
            await RemoveIntersectionsBetweenJawScanData();

        }

        /// <summary>
        /// True when IntersectionMarkers yields at least one marker.
        /// </summary>
        public bool IntersectionMarkersExisting
        {
            get
            {
                return IntersectionMarkers.Count() > 0;
            }
        }
        /// <summary>
        /// Prefers the markers of the real removal result, then those of the simulation, and
        /// otherwise returns an empty list. After the group is hidden, which drops the removal
        /// result, the simulation's markers are used.
        /// </summary>
        public IEnumerable<ViewerObject> IntersectionMarkers
        {
            get
            {
                if(_intersectionRemovalResult != null)
                {
                    return _intersectionRemovalResult.IntersectionMarkersCreated;
                }
                else if(_intersectionRemovalSimulationResult != null)
                {
                    return _intersectionRemovalSimulationResult.IntersectionMarkersCreated;
                }
                return new List<ViewerObject>();
            }
        }
        /// <summary>
        /// Showing makes each marker visible and raises its opacity to at least 0.2, so 0.05
        /// becomes 0.2 and 0.6 stays. Hiding only clears Visible. The first viewer found is redrawn
        /// once at the end.
        /// </summary>
        private void ToggleIntersectionMarkers(bool onOff)
        {
            Viewer useToForceDrawing = null;
            foreach (var vo in IntersectionMarkers)
            {
                if(useToForceDrawing == null && vo.Viewer != null)
                {
                    useToForceDrawing = vo.Viewer;
                }
                if (onOff)
                {
                    vo.Visible = true;
                    vo.Opacity = Math.Max(vo.Opacity, 0.2);
                }
                else
                {
                    vo.Visible = false;
                }
            }
            if(useToForceDrawing != null)
            {
                useToForceDrawing.EnforceDrawNow();
            }
        }

        private void cb_anatomicDistanceFalseColorBar_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (wasDisposed)
            {
                return;
            }
            ToggleIntersectionMarkers(cb_anatomicDistanceFalseColorBar.IsChecked.GetValueOrDefault(false));
        }

        /// <summary>
        /// Mirrors the visibility of removeIntersectionsGroup. Hiding also forgets the removal
        /// result, so IntersectionMarkers falls back to the simulation's markers.
        /// </summary>
        public bool RemoveIntersectionsGroupVisible
        {
            get
            {
                return removeIntersectionsGroup.Visibility == Visibility.Visible;
            }
            set
            {
                removeIntersectionsGroup.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                if (!value)
                {
                    _intersectionRemovalResult = null;
                }
            }
        }
        /// <summary>
        /// Closes the window when a cancel happened before the control was loaded.
        /// </summary>
        private void IJawMovementControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_abortLoadingRequested)
            {
                CloseMe();
            }


        }

        /// <summary>
        /// Does nothing when the control has no hosting window.
        /// </summary>
        private void CloseMe()
        {
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.Close();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without an argument, the name defaults to the calling member's name.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string pname = null)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(pname));
            }
        }

        /// <summary>
        /// Accepts lists of FileInfo only. With the general parser licensed, any non-empty list is
        /// accepted; otherwise the list is first filtered by the licensed formats' extensions.
        /// Returns whether any files remain.
        /// </summary>
        public bool CanDropFiles<T>(ref IList<T> loadableFiles)
        {
            if (typeof(T) == typeof(System.IO.FileInfo))
            {
                if (DentalData.Config.ApplicationSettings.ADFileParserPossible)
                {
                    return loadableFiles.Count > 0;
                }
                else
                {
                    List<string> allowedExtensions = new List<string>();
                    if (DentalData.Config.ApplicationSettings.ZebrisFileParserPossible)
                    {
                        allowedExtensions.AddRange(DentalData.Config.ApplicationSettings.ZebrisFileExtensionFilter.Split(new char[] { ';' }));
                    }
                    if (DentalData.Config.ApplicationSettings.PlanmecaFileParserPossible)
                    {
                        allowedExtensions.AddRange(DentalData.Config.ApplicationSettings.PlanmecaFileExtensionFilter.Split(new char[] { ';' }));
                    }
                    // loadableFiles must be a List<FileInfo>, and RemoveAll changes the caller's
                    // list in place. Each lowercased file name is matched against the ';'-separated
                    // filter entries as wildcard patterns, and an extension equal to an entry,
                    // such as ".xml", also matches.
                    var list = (loadableFiles as List<System.IO.FileInfo>);
                    list.RemoveAll(fi => !allowedExtensions.Contains(fi.Extension.ToLowerInvariant()) &&
                        !allowedExtensions.Any(ext => FileUtil.IsFilenameMatchesWildcard(fi.Name.ToLowerInvariant(), ext)));
                }
            }
            else
            {
                return false;
            }

            return loadableFiles.Count > 0;
        }
        /// <summary>
        /// Loads only the first file and then rebuilds the lists. Further files are ignored, and an
        /// empty list does nothing.
        /// </summary>
        public void DropFiles<T>(IList<T> loadableFiles)
        {
            foreach (var itm in loadableFiles)
            {
                var fileinfo = itm as System.IO.FileInfo;
                this.LoadJawMotionFile(fileinfo.FullName);
                this.PopulateDataBox();
                break;
            }
        }

        public bool CanDropFiles(ref IList<System.IO.FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection)
        {
            return CanDropFilesAsStatic(ref loadableFiles, out dragDropInfos, out allowMultipleSelection, Jaw);
        }

        /// <summary>
        /// Keeps only .jawmotion files, in any letter case, by removing the others from the
        /// caller's list, which must be a List&lt;FileInfo&gt;. Each remaining file gets a
        /// DragDropInfo aimed at this control type, and multiple selection is off.
        /// </summary>
        public static bool CanDropFilesAsStatic(ref IList<System.IO.FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection, DentalData.Jaw jaw)
        {
            var list = (loadableFiles as List<System.IO.FileInfo>);
            allowMultipleSelection = false;
            list.RemoveAll(fi => fi.Extension.ToLowerInvariant() != ".jawmotion");
            dragDropInfos = new List<DentalHelperLib.DragDropInfo>();
            foreach (var itm in loadableFiles)
            {
                var fileInfo = itm as System.IO.FileInfo;
                DragDropInfo i1 = new DragDropInfo();
                i1.FileInfo = fileInfo;
                i1.DropTarget = typeof(JawMovementPathControl);
                dragDropInfos.Add(i1);
            }
            return loadableFiles.Count > 0;
        }

        /// <summary>
        /// Maps the drag infos back to files and reuses DropFiles, so only the first file is
        /// loaded.
        /// </summary>
        public void DropFilesAs(IList<DragDropInfo> dragDropInfos)
        {
            DropFiles<System.IO.FileInfo>(dragDropInfos.Select((DentalHelperLib.DragDropInfo ddInfo) => ddInfo.FileInfo).ToList());
        }

    }
}
