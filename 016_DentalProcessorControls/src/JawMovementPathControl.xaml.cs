/*
 * The event handlers and workflows of the jaw-movement control. They cover file drop and load,
 * filling the path lists, step playback, imprint generation, the path overlay selection, manual
 * rotation of the upper jaw about the fitted axis, and removal of scan intersections. Loading sets
 * Jaw.JawMovementData. PopulateDataBox turns that data into combo entries. Choosing an entry sets
 * CurrentPath and rebuilds the ghost and axis solver. Whenever the slider step changes,
 * ApplyJawMovementStep moves the ghost and draws markers for that step. The rotation applied to
 * the upper jaw is kept in offsetAngleUpperJaw and must be undone with the same solver axis, so
 * ResetAxisSolverRotationToZero runs before any solver is replaced or the control is disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalProcessors;

using DentalBaseDotNet;

using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalConfig.Services.UI;
using EnumerableExtensions;

namespace DentalProcessorControls {
    /// <summary>
    /// Interaction logic for JawMovementPathControl.xaml
    /// </summary>
    public partial class JawMovementPathControl {
      
        /// <summary>
        /// Tracked-point markers drawn in render mode 1. Each key's list of kept locations is used
        /// only by the distance thinning in the CurrentPath setter.
        /// </summary>
        private DentalBaseDotNet.CanvasObject trackedPointsMarkerCanvas;
        private Dictionary<string, List<Vec3>> trackedPointsLocationPerKey;
        /// <summary>
        /// All tracked-point spheres, labels and arrows, so ClearMarker can dispose them together.
        /// The per-key dictionary holds the mode-0 spheres used for thinning.
        /// </summary>
        private List<ViewerObject> trackedPointsMarker = null;

        private Dictionary<string, List<ViewerObject>> trackedPointsMarkerPerKey = null;

        /// <summary>
        /// The red markers of the step shown now. They are replaced on every step change.
        /// </summary>
        private List<ViewerObject> currentStepMarkers;

        private JawMovementPath _CurrentPath;
        private bool _abortLoadingRequested = false;

        private JawAxisSolver axis_solver;
        private JawAxisSolver axis_solver_2;

        private DentalBaseDotNet.CanvasObject solverMarkersCanvas;
        private HashSet<(int itemNo, int stepNo)> solverMarkerTags;        
        private Dictionary<string, ViewerObject> solverMarkers = null;
        private Dictionary<string, ViewerObject> solverMarkersForAxisVisualization = null;  // markers for the rotation axis visualiation itself (1,3)
        private Dictionary<string, ViewerObject> solverMarkersDuringMovement = null;        // markers for the current fitness of the axis (2)
        
        /// <summary>
        /// A translucent copy of the lower-jaw scan that follows the solver's modeled motion.
        /// currentJawGhostTransformation is the pose last applied to it.
        /// </summary>
        private ViewerObject jawGhost = null;
        private Matrix4 currentJawGhostTransformation = new DentalBaseDotNet.Matrix4();

        /// <summary>
        /// The net angle, in radians, by which the upper jaw has been turned about the solver axis.
        /// The reset method applies its negative.
        /// </summary>
        private double offsetAngleUpperJaw = 0;

        /// <summary>
        /// Null until a solver has run. After that it holds RMS error, minimum angle and maximum
        /// angle.
        /// </summary>
        private double[] axisSolverInfoArgs = null;
        /// <summary>
        /// The cached feature-key result. It stays null for customer ID 0.
        /// </summary>
        private bool? _IsShowRotationAxisAllowedByFeatureKey = null;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is given.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName]string pname = null) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pname));
        }

        /// <summary>
        /// True when at least one listed entry has a path whose motion data has content. The
        /// sentinel entries have no path and do not count.
        /// </summary>
        public bool IsVirtualImprintGenerationPossible {
            get {
                if (MovementPathListComboBox.IsNullOrEmpty()) return false;
                return MovementPathListComboBox.Any(item => item.path!=null && item.path.JawMovementData.HasData);
            }
        }

        /// <summary>
        /// Accepts only FileInfo lists and removes every file whose extension is not in the
        /// motion-file filter. A filter such as "*.a;*.b" becomes ".a" and ".b". When the parser is
        /// not available the list is empty, so every file is removed and the result is false.
        /// </summary>
        public bool CanDropFiles<T>(ref IList<T> loadableFiles) {
            if (typeof(T) == typeof(FileInfo)) {
                var allowedExtensions = new List<string>();
                if (ApplicationSettings.ZebrisFileParserPossible) {
                    allowedExtensions.AddRange(
                        ApplicationSettings.ZebrisFileExtensionFilter
                            .Replace("*", "")
                            .ToLowerInvariant()
                            .Split(';'));
                }
                (loadableFiles as List<FileInfo>).RemoveAll(fi => !allowedExtensions.Contains(fi.Extension.ToLowerInvariant()));
            } else {
                return false;
            }

            return loadableFiles.Count > 0;
        }

        /// <summary>
        /// Only the first file is loaded, because the loop stops after one pass. The path list is
        /// then rebuilt from the loaded data.
        /// </summary>
        public void DropFiles<T>(IList<T> loadableFiles) {
            foreach (T file in loadableFiles) {
                var fi = file as FileInfo;                
                LoadJawMotionFile(fi.FullName);
                PopulateDataBox();
                break;
            }
        }

        public bool CanDropFiles(ref IList<FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection) {
            return CanDropFilesAsStatic(ref loadableFiles, out dragDropInfos, out allowMultipleSelection, this.Jaw);
        }

        /// <summary>
        /// Keeps only .jawmotion files and creates one drag-drop entry per file, aimed at this
        /// control type. Multiple selection is always off. The jaw argument is not used.
        /// </summary>
        public static bool CanDropFilesAsStatic(ref IList<FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection,Jaw jaw) {
            List<FileInfo> pbList = loadableFiles as List<FileInfo>;            
            allowMultipleSelection = false;
            pbList.RemoveAll(fi => fi.Extension.ToLowerInvariant() != ".jawmotion");

            dragDropInfos = new List<DragDropInfo>();
            foreach (var item in loadableFiles) {
                DragDropInfo dragDropInfo = new DragDropInfo();

                dragDropInfo.FileInfo = item;
                dragDropInfo.DropTarget = typeof(JawMovementPathControl);

                dragDropInfos.Add(dragDropInfo);
            }

            return loadableFiles.Count > 0;
        }

        public void DropFilesAs(IList<DragDropInfo> dragDropInfos) {
            DropFiles(dragDropInfos.Select(ddInfo => ddInfo.FileInfo).ToList());
        }

        /// <summary>
        /// Parses a motion file, links it to the jaw's registration and stores it on the jaw. Every
        /// failure is shown to the user, clears Jaw.JawMovementData and returns null.
        /// </summary>
        public DentalData.JawMovementData LoadJawMotionFile(string filename) {
            try {
                JawMovementData data = null;
                // Only .xml and .jawmotion files are parsed. Any other extension leaves data null
                // and ends up in the "no motion data" error below.
                if (filename.ToLowerInvariant().EndsWith(".xml") || filename.ToLowerInvariant().EndsWith(".jawmotion")) {
                    if (!ApplicationSettings.ZebrisFileParserPossible) {
                        throw new Exception(ConfigBase.Translation["JawMovementFileFormatNotLicensed"]);
                    }
                    data = JawMovementDataProvider.LoadDentalMeasurementFile(filename);
                    if (data == null) {
                        throw new Exception(ConfigBase.Translation["JawMovementRegistrationMeasurementFileIsNull"]);
                    }
                    bool requiresRegistrationInformation = data.RequiresRegistration;
                    // Data that needs registration is refused unless the jaw has registered
                    // objects and a registration object, and none of them is unregistered. A null
                    // registration flag counts as unregistered.
                    if (Jaw == null || (requiresRegistrationInformation && (Jaw.AllPartsOfTypes(ToothPartTypeCollection.JawRegisterdObjects).Count == 0 || Jaw.AllPartsOfTypes(ToothPartTypeCollection.JawRegisterdObjects).Any(p => p.IsUnregistered ?? true)
                        || Jaw.AllPartsOfTypes(ToothPartTypeCollection.JawRegisterObject).Count == 0 || Jaw.AllPartsOfTypes(ToothPartTypeCollection.JawRegisterObject).Any(p => p.IsUnregistered ?? true)))) {

                        throw new Exception(ConfigBase.Translation["JawMovementRegistrationRequiredBeforeLoadingPathes"]);

                    }

                    // The step is set to -1 and every part's jaw matrix is baked into its mesh
                    // before any matrix is read, so the registration below works on meshes in
                    // their final pose.
                    CurrentJawMovementStep = -1;
                    foreach (ToothPart part in Jaw.AllParts) {
                        part.ApplyTransformationToMeshUsingJawMatrix();
                    }

                    Matrix4 registrationToScanMatrix = Matrix4.Identity;
                    JawMovementFileFormats.MovementRegisterInfo movementRegisterInfo = null;
                    List<Vec3> planePoints = null;
                    if (requiresRegistrationInformation) {
                        ToothPart biteRegistration = Jaw.AllPartsOfTypes(ToothPartTypeCollection.JawRegisterObject)[0];
                        // A missing stored matrix becomes Zero, so the check on the next line
                        // rejects it together with NaN matrices.
                        registrationToScanMatrix = biteRegistration.GetMeshData_Matrix4("BiteRegisterCADMatrixOnLoad") ?? Matrix4.Zero;
                        if (registrationToScanMatrix.isZero || registrationToScanMatrix.isNaN_Or_Infinity) {
                            throw new Exception("BiteRegisterCADMatrixOnLoad not set");
                        }
                        // The registration matrix is the matrix stored at load time followed by
                        // the bite registration's current world matrix.
                        registrationToScanMatrix = registrationToScanMatrix * biteRegistration.MatrixToWorld;                      
                        //check if we have additional information
                        movementRegisterInfo = JawMovementHelper.ExtractMovementRegisterInfo(biteRegistration);

                    } else {
                        // Without registration, the jaw's tilt projection is used when it is
                        // valid; otherwise the identity stays in place.
                        Matrix4 jawMatrix = Jaw.TiltProjectMatrix;
                        if (!jawMatrix.isNaN_Or_Infinity && !jawMatrix.isZero) {
                            registrationToScanMatrix = jawMatrix;
                        }
                    }

                    data.RegistrationToScanMatrix = registrationToScanMatrix;                               
                    // Plane points and the coordinate system are taken only from valid metadata.
                    // Without them planePoints stays null and the debug markers are skipped.
                    if (JawMovementHelper.IsMetadataValid(movementRegisterInfo)) {
                        data.PlanePoints = planePoints = movementRegisterInfo.Plane;                      
                        data.MovementRegisterLibraryCoordinateSystem = movementRegisterInfo.CoordinateSystem;
                    }

                    //add marker for debuging
                    if (ApplicationSettings.JawMovementDebugMarkLocation && requiresRegistrationInformation && planePoints!=null && planePoints.Count==3) {
                        Vec3 p1 = planePoints[0];
                        Vec3 p2 = planePoints[1];
                        Vec3 p3 = planePoints[2];
                        this.Scene.AddSphereMarker(registrationToScanMatrix * p1, 1, System.Drawing.Color.Yellow, false);
                        this.Scene.AddSphereMarker(registrationToScanMatrix * p2, 1, System.Drawing.Color.Yellow, false);
                        this.Scene.AddSphereMarker(registrationToScanMatrix * p3, 1, System.Drawing.Color.Yellow, false);
                        this.Scene.AddTextMarker(registrationToScanMatrix * p1, "m1", 5, System.Drawing.Color.Yellow);
                        this.Scene.AddTextMarker(registrationToScanMatrix * p2, "m2", 5, System.Drawing.Color.Yellow);
                        this.Scene.AddTextMarker(registrationToScanMatrix * p3, "m3", 5, System.Drawing.Color.Yellow);
                    }

                }
                
                if (data is null || data.HasData == false) {
                    throw new Exception(ConfigBase.Translation["JawMovementFileDoesNotContainMotionData"]);
                }
                // The current path is dropped before the jaw gets new data, so no markers of the
                // old path stay bound to replaced data.
                this.CurrentPath = null;
                Jaw.JawMovementData = data;
                // New data starts with no overlay paths selected, which also disables the
                // include-selected checkbox.
                this.PathCountSelected = 0;
                this.SynchronizeSelectOrUnselectAllPathesState();
                return data;                
            } catch (Exception e) {
                SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("Articulator.JawMotion.LoadFailed", e.Message), ConfigBase.Translation["Articulator.JawMotion.LoadFailed.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                Jaw.JawMovementData = null;
            }
            return null;
        }

       
        /// <summary>
        /// Handles every change of the combo selection. Null clears the path. The load-from-file
        /// entry opens a file dialog. Any other entry becomes the current path, and the ghost and
        /// axis solver are rebuilt for it.
        /// </summary>
        private void comboxBoxPathSelection_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboJawMovementPath comJawMoPat = comboxBoxPathSelection.SelectedItem as ComboJawMovementPath;
            if (comJawMoPat == null) {
                CurrentPath = null;
                return;
            }
            if (comJawMoPat.Name != null && comJawMoPat.Name == "LoadFromFile") {
                OpenFileDialog fd = new OpenFileDialog();
                List<string> filters = new List<string>();
                if (ApplicationSettings.ZebrisFileParserPossible) {
                    filters.Add(ConfigBase.Translation["JawMovementFiles"] + "|" + ApplicationSettings.ZebrisFileExtensionFilter);
                }
                // The dialog filter is empty when the motion parser is not available.
                fd.Filter = String.Join("|", filters);
                fd.Title = ConfigBase.Translation["JawMovementPathControl.LoadFileDialogTitle"];
                if (Jaw != null && !string.IsNullOrEmpty(Jaw.ProjectDir) && Directory.Exists(Jaw.ProjectDir)) {
                    fd.InitialDirectory = Jaw.ProjectDir;
                }
                
                System.Windows.Forms.IWin32Window mainWindow = System.Windows.Application.Current?.MainWindow as System.Windows.Forms.IWin32Window;
                if (fd.ShowDialog(mainWindow) == System.Windows.Forms.DialogResult.OK) {
                    LoadJawMotionFile(fd.FileName);
                    // A successful load refills the list. That replaces the entries and moves the
                    // selection, so this handler runs again for the new entry.
                    PopulateDataBox();
                    return;
                } else {
                    // Cancelling before any real path was chosen closes the window. When the
                    // control is not loaded yet, the Loaded handler closes it through
                    // _abortLoadingRequested.
                    if (closeWhenCancelCkicked) {
                        _abortLoadingRequested = true;
                        if(IsLoaded) CloseMe();
                    }                    
                    return;
                }
            }

            // From here on, cancelling a later dialog keeps the window open.
            closeWhenCancelCkicked = false;
            // The upper-jaw rotation is undone before anything else, because it must use the axis
            // of the solver that applied it.
            ResetAxisSolverRotationToZero();
            ClearMarker();
            CurrentPath = comJawMoPat.path;
            if (IsShowRotationAxisAllowed) {
                initializeJawGhost();
                // Index 0 is the none entry, so it gets no solver. Setting axis_solver to null
                // then hides the axis drawing, but axisSolverInfoArgs keeps its last values.
                if (comJawMoPat != null && comboxBoxPathSelection.SelectedIndex > 0) {
                    initializeAxisSolver();
                } else {
                    axis_solver = null;
                }
                RaisePropertyChangedForRotationAxisInformation();
                if (IsShowRotationAxisEnabled) {
                    drawSolverAxis();
                }
                showGhostCheckBox.IsChecked = false;
                useBoundingBoxEdgesInstead.IsChecked = false;
                addSecondAxis.IsChecked = false;
            }
        }


        /// <summary>
        /// The setter copies items into the existing collection, so bindings to the getter keep the
        /// same instance.
        /// </summary>
        public ObservableCollection<ComboJawMovementPath> MovementPathListComboBox {
            get {
                return _movementPathListComboBox;
            }
            set {
                _movementPathListComboBox.Clear();
                if (value != null) {
                    foreach (ComboJawMovementPath x in value) {
                        _movementPathListComboBox.Add(x);
                    }
                }
                RaisePropertyChanged("MovementPathListComboBox");
                RaisePropertyChanged("IsVirtualImprintGenerationPossible");
            }
        }
        public ObservableCollection<ComboJawMovementPath> MovementPathListBox {
            get {
                return _movementPathListBox;
            }
            set {
                _movementPathListBox.Clear();
                if (value != null) {
                    foreach (ComboJawMovementPath x in value) {
                        _movementPathListBox.Add(x);
                    }
                }
            }
        }


        /// <summary>
        /// Builds the path entries from Jaw.JawMovementData and, on first use, auto-loads motion
        /// files from the project folder. It returns false when there is no jaw or the user cancels
        /// the file choice.
        /// </summary>
        public bool PopulateDataBox(bool isInit = false) {
            if (Jaw == null) return false;
            
            JawMovementData jawMotionData = Jaw.JawMovementData;

            bool probablyCANCELED = true;
            // Auto-loading happens only on initialization, without data, with the setting on and
            // with a project folder.
            if (jawMotionData == null && isInit && DentalData.Config.ApplicationSettings.AutoLoadJawMotionFiles && Jaw.ProjectDir != null) {
                List<string> jawMotionFiles = Directory.GetFiles(Jaw.ProjectDir, "*.jawMotion").ToList();
                // A single file is loaded without asking. With several files the user chooses one,
                // with the first file preselected.
                if (jawMotionFiles.Count() == 1) {
                    jawMotionData = this.LoadJawMotionFile(jawMotionFiles.First());                    
                } else if (jawMotionFiles.Count() > 1 ) {
                    List<FileInfo> jawMotionFileInfos = jawMotionFiles
                                .Select(path => new FileInfo(path))
                                .ToList();
                    MultiMessageBoxOptionsSettings<FileInfo> multiMessageBoxSettings = new MultiMessageBoxOptionsSettings<FileInfo>(
                        "JawMovementPathControl.SelectJawMotionFileToLoad",
                        TryFindResource("jawMotionFileInfoTemplate") as DataTemplate,
                        jawMotionFileInfos, 
                        new List<int> { 0 }, jawMotionFileInfos.FirstOrDefault()
                    );                    
                    MultiMessageBoxWithOptionsResult<FileInfo> loadJawMotionFileResult = MultiMessageBoxWithOptions.Show("JawMovementPathControl.SelectJawMotionFile", 
                        multiMessageBoxSettings, 
                        "JawMovementPathControl.SelectJawMotionFile.Load", 
                        "JawMovementPathControl.SelectJawMotionFile.LoadOther", 
                        "JawMovementPathControl.SelectJawMotionFile.Cancel"
                    ); 
                    // Button 0 loads the chosen file. Button 1 loads nothing and leaves the
                    // load-from-file entry for the user. Any other result is a cancel.
                    if ( loadJawMotionFileResult.Result == 0 ) {                       
                        jawMotionData = this.LoadJawMotionFile(loadJawMotionFileResult.SelectedOption.FullName);
                    } else if (loadJawMotionFileResult.Result == 1) {
                        //do nothing, so we use the button-setter code that is provided bellow
                    } else {
                        //cancel        
                        probablyCANCELED = false;                        
                        if (closeWhenCancelCkicked) {
                            _abortLoadingRequested = true;
                            if(IsLoaded) CloseMe();
                        }
                        return false;
                    }                                            
                }
                // The notice appears whenever data came from an auto-load, whether one file was
                // found or several.
                if (jawMotionData is not null) {
                    UiMessagingService.SolverenNotificationShow(TranslationProvider["JawMovementPathControl.JawMotionFileAutomaticallyImported.Title"], TranslationProvider["JawMovementPathControl.JawMotionFileAutomaticallyImported.Description"], image:PromptImage.Information);
                }
            }

            
            List<JawMovementPath> allPathes = null;
            try {
                // Path calculation errors are shown as a message box. The list then falls back to
                // the entries used when there are no paths.
                allPathes = jawMotionData?.CalculatePathes();
            } catch (Exception e) {
                UiMessagingService.ShowMessageBox(ConfigBase.Translation.StringFormat("Articulator.JawMotion.LoadFailed", e.Message), ConfigBase.Translation["Articulator.JawMotion.LoadFailed.Title"], image:PromptImage.Error);                
            }

            List<ComboJawMovementPath> iconList = new List<ComboJawMovementPath>();
            if (allPathes != null && allPathes.Count > 0) {
                int pos = 0;
                foreach (JawMovementPath path in allPathes) {
                    ComboJawMovementPath c = new ComboJawMovementPath();
                    c.ID = pos;
                    // Names are numbered from 1. Path names that are not blank are appended in
                    // quotes; for example, the second path named X becomes "2: \"X\"".
                    c.Name = (pos + 1).ToString();
                    if (path.Name != null && path.Name.Trim() != "") {
                        c.Name += ": \"" + path.Name + "\"";
                    }
                    
                    c.path = path;
                    iconList.Add(c);

                    pos++;
                }
                // The field is replaced, not filled through the setter, so the bound instance
                // changes. The notifications at the end of this method announce that.
                _movementPathListComboBox = new ObservableCollection<ComboJawMovementPath>(iconList);
                // The final combo order is none, then the paths in calculation order, then
                // load-from-file.
                _movementPathListComboBox.Insert(0, nonePathOption);
                _movementPathListComboBox.Add(loadFromFileOption);

                // Intersection removal starts asynchronously once paths exist. It returns at once
                // when a simulation result is already stored. A user cancel is swallowed here.
                Dispatcher.BeginInvoke(new Func<Task>(async () => {
                    try {
                        await RemoveIntersectionsBetweenJawScanData();
                    } catch (UserBreakException ex) {
                        return;
                    }
                }));
            } else {
                // During initialization an empty list holds only the load-from-file entry. Later
                // repopulations also keep the none entry in front.
                if (isInit) {
                    _movementPathListComboBox = new ObservableCollection<ComboJawMovementPath>();
                    _movementPathListComboBox.Add(loadFromFileOption);
                } else {
                    _movementPathListComboBox = new ObservableCollection<ComboJawMovementPath>();
                    _movementPathListComboBox.Insert(0, nonePathOption);
                    _movementPathListComboBox.Add(loadFromFileOption);
                }
            }

            if (_movementPathListComboBox[0] == loadFromFileOption && !probablyCANCELED) {

            } else {
                // Index 0 is the none entry whenever it was inserted, and the load-from-file entry
                // in the empty initialization case.
                comboxBoxPathSelection.SelectedIndex = 0;
            }
            // The overlay list holds the paths only, followed by the select-all entry.
            MovementPathListBox = new ObservableCollection<ComboJawMovementPath>(iconList);
            MovementPathListBox.Add(selectUnselectAllOption);

            // Overlays are reset because the listed paths were recreated.
            pathVisualizerWPF.OverlayPathes = null;

            // The setting can preselect every path for imprint generation and check
            // include-selected.
            if (DentalData.Config.ApplicationSettings.JawMovementControlImprintGenerationIncludeAllByDefault && allPathes != null && allPathes.Count > 0) {
                SelectOrUnselectAllPathes(true);
                checkBoxImprintIncludeSelected.IsChecked = true;
            }
            RaisePropertyChanged("MovementPathListComboBox");
            RaisePropertyChanged("IsVirtualImprintGenerationPossible");
            return probablyCANCELED;
        }

        /// <summary>
        /// Moves the ghost, lets the base class apply the step, then replaces the current-step
        /// markers. These are red spheres at the tracked points, the solver's input points and,
        /// while the ghost is visible, the modeled points that show how well the axis fits.
        /// </summary>
        public override void ApplyJawMovementStep(int targetPosition) {
            ApplyJawGhostMovementStep(targetPosition);
            base.ApplyJawMovementStep(targetPosition);

            // During imprint generation the 2D visualizer keeps its step. It is also updated only
            // when this runs on the dispatcher thread.
            if (!isInImprintMode && pathVisualizerWPF != null) {
                if (Dispatcher.CheckAccess()) {
                    pathVisualizerWPF.CurrentStep = CurrentJawMovementStep;
                }
            }
            ClearCurrentStepMarkers();

            // Markers are drawn only for a valid step. -1 or a step past the end only clears the
            // old markers.
            if (Scene != null && CurrentJawMovementStep >= 0 && _CurrentPath != null && _CurrentPath.Steps.Count > CurrentJawMovementStep) {
                int i = CurrentJawMovementStep;
                if (currentStepMarkers == null) {
                    currentStepMarkers = new List<ViewerObject>();
                }
                for (int lowerJaw = 0; lowerJaw < 2; lowerJaw++) {
                    Dictionary<string, Vec3> trackingLocations = lowerJaw == 0 ? _CurrentPath.TrackedPointsLower : _CurrentPath.TrackedPointsUpper;
                    if (trackingLocations != null) {
                        Matrix4 matrix = _CurrentPath.GetTransformationAbsolute(i, lowerJaw == 0, false);
                        foreach (string key in trackingLocations.Keys) {
                            Vec3 loc = trackingLocations[key];
                            if (!loc.isNaN_Or_Infinity) {
                                loc = matrix * loc;
                                ViewerObject sphereMarker = Scene.AddSphereMarker(loc, ApplicationSettings.JawMovementCurrentPointsVisualizationRadius, System.Drawing.Color.Red);
                                currentStepMarkers.Add(sphereMarker);
                            }
                        }
                    }
                    if(axis_solver != null) {                  
                        if (lowerJaw == 0 &&  axis_solver != null) {
                            // The solver's input points belong to the lower jaw, so they are drawn
                            // once, in the lower-jaw pass.
                            foreach (var point in axis_solver.getInputPoints(i)) {
                                ViewerObject sphereMarker = Scene.AddSphereMarker(point, 0.01, System.Drawing.Color.Red);
                                currentStepMarkers.Add(sphereMarker);
                            }
                        }
                        //draws the current fitness of the axis
                        if (IsShowRotationAxisAllowed && jawGhost != null && jawGhost.Visible && lowerJaw == 0 && axis_solver != null) {

                            // The fit markers are rebuilt from scratch on every step, and their
                            // keys number the modeled points from zero.
                            ClearSolverAxisMarkerDuringMovement();
                            solverMarkersDuringMovement = new Dictionary<string, ViewerObject>();

                            List<Vec3> modPoints = axis_solver.getModeledPoints(i);
                            int cnt = 0;
                            foreach(Vec3 x in modPoints) {
                                SphereObject sphere = Scene.AddSphereMarker(x, 0.01, System.Drawing.Color.LawnGreen);
                                string key = "step: marker " + cnt.ToString();
                                solverMarkersDuringMovement[key] = sphere;
                                cnt++;
                            }
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-syncs the control with the jaw and the lock. It redraws the current path and checks
        /// the show-imprint box when an imprint is already shown.
        /// </summary>
        private void Initialize() {
            if (Jaw == null) {
                return;
            }
            this.RestrictMoveToUpperOrLower = null;
            this.IsEnabled = !IJawMovementControl.IsJawMovementLocked;
            if (IsEnabled) {
                CurrentJawMovementStep = 0;
            } else {
                CurrentJawMovementStep = -1;
            }
            JawMovementPath oldPath = CurrentPath;
            // Setting null and then the same path again makes the CurrentPath setter clear and
            // redraw every marker and reset the slider.
            CurrentPath = null;
            CurrentPath = oldPath;

            if (checkBoxShowImprint!=null && DentalData.Config.ApplicationSettings.JawMovementAllowShowImprint && Jaw!=null && Jaw.ArticulatorResults!=null) {
                foreach (ArticulatorMovementType type in ArticulatorMovementTypeCollection.JawMovementPathData.Where(t => Jaw.ArticulatorResults.ContainsKey(t)).ToList()) {
                    ArticulatorResult articulatorResult = Jaw.ArticulatorResults[type];
                    if (articulatorResult != null && articulatorResult.DynamicImprintRangeImage.TriangleCount > 0) {
                        checkBoxShowImprint.Visibility = Visibility.Visible;
                        if (articulatorResult.DynamicImprintRangeImage.Visible && articulatorResult.DynamicImprintRangeImage.IsAddedToViewer) {
                            // The handler is detached around the check, so showing an imprint that
                            // is already visible does not start another asynchronous show.
                            checkBoxShowImprint.Checked -= checkBoxShowImprint_CheckedUnchecked;
                            checkBoxShowImprint.IsChecked = true;
                            checkBoxShowImprint.Checked += checkBoxShowImprint_CheckedUnchecked;
                        }
                    }
                }
            }
        }

        private void StepsSlider_ValueChanged(object sender, RoutedEventArgs e) {
            if (Jaw == null || CurrentPath == null) {
                return;
            }
            // The slider value is truncated to a step index. Its maximum equals the step count and
            // is clamped later in GetTransformationMatrixForStepPosition.
            this.CurrentJawMovementStep = (int)StepsSlider.Value;
            if (pathVisualizerWPF != null) {
                pathVisualizerWPF.CurrentStep = CurrentJawMovementStep;
            }
        }
        
        #region Dispose
        /// <summary>
        /// Teardown runs once, guarded by wasDisposed. The upper-jaw rotation is undone and
        /// imprints are cleared only on explicit disposal, not from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!wasDisposed) {
                if(!wasDisposed && disposing && IsShowRotationAxisAllowed) {
                    ResetAxisSolverRotationToZero();
                }
                // The flag is set before the cleanup, so a second call made while cleaning up
                // returns at once.
                wasDisposed = true;
                // Drops the step and the path through the CurrentPath setter, which clears the
                // path markers.
                repeatManuallyControl_UnLoaded();
                if (disposing && ApplicationSettings.JawMovementAutoClearImprintOnClose) {
                    ClearImprintMeshes();
                }
                if (_CurrentPath != null) {
                    _CurrentPath = null;
                }
                ClearMarker();
                ClearReferenceVisualizer();
                if (_intersectionRemovalResult != null) {
                    _intersectionRemovalResult.Dispose();
                    _intersectionRemovalResult = null;
                }
                if (_intersectionRemovalSimulationResult != null) {
                    _intersectionRemovalSimulationResult.Dispose();
                    _intersectionRemovalSimulationResult = null;
                }
                base.Dispose(disposing);
            }
        }

        private void repeatManuallyControl_UnLoaded() {
            CurrentJawMovementStep = -1;
            CurrentPath = null;
        }
        #endregion Dispose
        /// <summary>
        /// Returns the absolute transformation of the requested jaw for a step. A step past the end
        /// is clamped to the last one; for example, step 10 of a 10-step path uses step 9. A
        /// negative step or a missing path gives the identity.
        /// </summary>
        public override Matrix4 GetTransformationMatrixForStepPosition(int targetStepPosition, bool lowerJaw) {
            Matrix4 transformationLower = Matrix4.Identity;
            Matrix4 transformationUpper = Matrix4.Identity;
            if (Jaw != null && _CurrentPath != null && targetStepPosition >= 0 && _CurrentPath.Steps != null && _CurrentPath.Steps.Count > 0) {
                if (targetStepPosition >= _CurrentPath.Steps.Count) {
                    targetStepPosition = _CurrentPath.Steps.Count - 1;
                }
                transformationLower = _CurrentPath.GetTransformationAbsolute(targetStepPosition, true, true);
                transformationUpper = _CurrentPath.GetTransformationAbsolute(targetStepPosition, false, true);
            }
            if (lowerJaw) {
                return transformationLower;
            } else {
                return transformationUpper;
            }
        }

        /// <summary>
        /// Collects the paths to imprint and generates the virtual imprint, either synchronously or
        /// on a worker thread with a cancellable hourglass. Errors and cancels are reported
        /// separately. The finally block always restores the path and slider step that were active
        /// before.
        /// </summary>
        private async void buttonGenerateImprint_Click(object sender, RoutedEventArgs e) {
            List<JawMovementPath> pathes = new List<JawMovementPath>();
            if (CurrentPath != null) {
                pathes.Add(CurrentPath);
            }
            // Checked overlay paths are added after the current path. A path that is both current
            // and an overlay is added twice.
            if(checkBoxImprintIncludeSelected.IsChecked==true && pathVisualizerWPF.OverlayPathes!=null) {
                foreach (JawMovementPath iterationPath in pathVisualizerWPF.OverlayPathes) {
                    pathes.Add(iterationPath);
                }
            }
            // With no path chosen, the user picks from all listed paths. Button 0 uses the
            // selection, button 1 uses every path, and anything else stops without changes.
            if (pathes.Count == 0) {
                List<ComboJawMovementPath> options = MovementPathListBox.ToList();
                options.Remove(selectUnselectAllOption);
                MultiMessageBoxOptionsSettings<ComboJawMovementPath> showPathDialogOptions = new MultiMessageBoxOptionsSettings<ComboJawMovementPath>(
                        "JawMovementNoPathSelected.PathList",
                        (DataTemplate)TryFindResource("DataTemplatePathForImprint"),
                        options,
                        new List<int> { 0 }
                        );
                showPathDialogOptions.AllowMultipleSelection = true;
                showPathDialogOptions.DisableButtonRequiringUserSelectionWhenNoSelection = true;

                MultiMessageBoxWithOptionsResult<ComboJawMovementPath> showPathResult = MultiMessageBoxWithOptions.Show("JawMovementNoPathSelected",
                    showPathDialogOptions,
                    "JawMovementNoPathSelected.UseSelected",
                    "JawMovementNoPathSelected.UseAll",
                    "JawMovementNoPathSelected.Cancel"
                );
                switch (showPathResult.Result) {
                    case 0:
                        pathes = showPathResult.SelectedOptions.Select(i => i.path).ToList();
                        break;
                    case 1:
                        pathes = options.Select(i => i.path).ToList();
                        break;
                    default:
                        return;
                }                
            }

            bool includeRecos = false;
            // The question about including reconstructions is asked only when reconstructions
            // exist; otherwise they are left out.
            if (Jaw.AllPartsOfTypes(ToothPartTypeCollection.Reconstructions).Count > 0) {
                //question only needed when teeth are available
                includeRecos = SolverenMessageBox.Show(ConfigBase.Translation["IncludeReconstructionsForImprintQuestion"], ConfigBase.Translation["GenerateImprint"], MessageBoxButton.YesNo) == MessageBoxResult.Yes;
            }
            List<Tooth> ignoreRecoTeeth = null;

            // The path and step are saved here because generation moves the jaws. The finally
            // block restores them.
            JawMovementPath oldPath = CurrentPath;
            int oldID = CurrentJawMovementStep;
              
            Viewer.ContextMenusDisabledLock contextMenusDisabled = null;
            bool userBreak = false;
            try {
                isInImprintMode = true;
                contextMenusDisabled = new Viewer.ContextMenusDisabledLock(Scene);
                this.IsEnabled = false;
                bool error = false;
                using (DentalBaseDotNet.HourGlassHolder hourGlass = new DentalBaseDotNet.HourGlassHolder()) { //if not async clearing is slow
                    if (checkBoxShowImprint.IsChecked ?? false) {
                        // A visible imprint is hidden before generation and shown again only after
                        // success.
                        await ShowOrHideImprint(false);
                    }
                    try {
                        if (!ApplicationSettings.JawMovementGenerateImprintAsync) {
                            List<ArticulatorResult> articulatorResult = null;
                            // The synchronous path runs the generation through a helper that
                            // avoids the window-hang detection; its result is null on failure.
                            ThreadPowerAcquiration.RunThisFunctionAvoidWindowsHangDetection(new Action(() => {
                                articulatorResult = ArticulatorProcessor.GenerateJawMovementImprint(Jaw, this, pathes, includeRecos, ignoreRecoTeeth);
                            }));
                            if (articulatorResult == null) {
                                error = true;
                            } else {
                                ArticulatorProcessor.SetJawMovementImprintResultsToJaw(Jaw, articulatorResult);
                            }
                        } else {
                            
                            using (AsyncAwaitHelper aw = new AsyncAwaitHelper(Dispatcher)) {
                                Window mainWindow = Window.GetWindow(this);
                                this.IsEnabled = false;
                                try {     
                                    string gpuHintExstra = "";
                                    if(ApplicationSettings.JawMovement_ImprintGenerationOnGPU && ApplicationSettings.RangeImageGPU && Scene != null && Scene.RangeImageGPURendererSupported) {
                                        string gpuDescriptionTranslation = ConfigBase.Translation["JawMovement_ImprintGenerationOnGPUShortHint"];
                                        if (!string.IsNullOrWhiteSpace(gpuDescriptionTranslation)) {
                                            gpuHintExstra += " ("+gpuDescriptionTranslation+")";
                                        }
                                    }
                                    aw.ShowHourGlass(mainWindow, true, ConfigBase.Translation["VirtualJawImprints"] + gpuHintExstra, true, true, true);
                                    var articulatorResult = await aw.callFuncAsync(() => {
                                        return ArticulatorProcessor.GenerateJawMovementImprint(Jaw, this, pathes, includeRecos, ignoreRecoTeeth, aw._watchDog);
                                    });
                                    if (articulatorResult is null) {
                                        error = true;
                                    } else {
                                        ArticulatorProcessor.SetJawMovementImprintResultsToJaw(Jaw, articulatorResult);
                                    }
                                } catch (UserBreakException exe) {
                                    error = true;
                                    throw;
                                } finally {
                                    this.IsEnabled = true;
                                }
                            }
                        }
                        if (!error) {
                            if (checkBoxShowImprint.IsChecked ?? false) {
                                await ShowOrHideImprint(true);
                            }                            
                        }
                        if (DentalData.Config.ApplicationSettings.JawMovementAllowShowImprint) {
                            checkBoxShowImprint.Visibility = Visibility.Visible;
                        }
                    } catch (UserBreakException exe) {
                        error = true;
                        userBreak = true;
                    } catch (Exception exe) {
                        error = true;
                        // A cancel wrapped as an inner exception is treated as a user break as
                        // well and is not reported.
                        if (exe.InnerException is UserBreakException exe_ubex) {
                            userBreak = true;
                        } else {
                            ErrorReporting.HandleException(exe, false);                            
                        }
                    }
                    if (error) {
                        await ShowOrHideImprint(false);
                    }
                }
                // The early return on error still runs the finally block below, so the path and
                // step are restored in every case.
                if (error) {
                    if (!userBreak) {
                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorGeneratingImprint"], ConfigBase.Translation["GenerateImprint"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return;
                } else {                    
                    GeneratedImprint = true;
                }
            } finally {
                this.isInImprintMode = false;
                if (contextMenusDisabled != null) {
                    contextMenusDisabled.Dispose();
                    contextMenusDisabled = null;
                }                
                this.IsEnabled = true;
                // Reassigning the old path resets the step to 0 through the setter. The slider
                // assignments then move back to the saved step, or to step 0 with no step applied.
                CurrentPath = oldPath;
                if (oldID >= 0) {
                    StepsSlider.Value = oldID;
                } else {
                    CurrentJawMovementStep = -1;
                    StepsSlider.Value = 0;
                }
            }
        }

        public event EventHandler<bool> GeneratedImprintChanged;
        /// <summary>
        /// Every write, even with an unchanged value, raises GeneratedImprintChanged.
        /// </summary>
        public bool GeneratedImprint {
            get {
                return _GeneratedImprint;
            }
            set {
                _GeneratedImprint = value;
                if (GeneratedImprintChanged != null) {
                    GeneratedImprintChanged(this, value);
                }
            }
        }

        /// <summary>
        /// The number of checked overlay paths. At zero, the include-selected checkbox is unchecked
        /// and disabled so the imprint cannot rely on an empty overlay.
        /// </summary>
        public int PathCountSelected {
            get {
                return _pathCountSelected;
            } set {
                _pathCountSelected = value;
                if (value == 0) {
                    checkBoxImprintIncludeSelected.IsChecked = false;
                    checkBoxImprintIncludeSelected.IsEnabled = false;
                } else {
                    checkBoxImprintIncludeSelected.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Handles each overlay checkbox, whose Tag holds its entry. The select-all entry selects
        /// or clears every path, and the indeterminate state does nothing. Other entries add or
        /// remove one path and adjust the count. The overlay is then redrawn and the tri-state
        /// synced.
        /// </summary>
        private void WPFOverlay_CheckBox_CheckedChanged(object sender, RoutedEventArgs e) {
            System.Windows.Controls.CheckBox cb = (System.Windows.Controls.CheckBox)sender;
            ComboJawMovementPath pathInfo = cb.Tag as ComboJawMovementPath;
            if (pathInfo == null) return;

            if (pathVisualizerWPF.OverlayPathes == null)
                pathVisualizerWPF.OverlayPathes = new List<JawMovementPath>();

            if ("SelectUnselectAll".Equals(pathInfo.Name)) {
                //we need to check these if everything or nothing should be selected.
                bool? isChecked = cb.IsChecked;
                bool trueIfSelectAllFalseOtherwise = isChecked != null && isChecked == true;
                if (cb.IsChecked != null) {
                    SelectOrUnselectAllPathes(trueIfSelectAllFalseOtherwise);
                }
            } else {
                // This relies on the binding having already written the new check state into the
                // entry before the handler runs.
                if (pathInfo.IsWPFOverlayPathSelected == true) {
                    pathVisualizerWPF.OverlayPathes.Add(pathInfo.path);
                    PathCountSelected++;
                } else {
                    pathVisualizerWPF.OverlayPathes.Remove(pathInfo.path);
                    PathCountSelected--;
                }
            }
            using (new DentalBaseDotNet.HourGlassHolder()) {
                pathVisualizerWPF.UpdateVisuals();
            }
            SynchronizeSelectOrUnselectAllPathesState();
        }

        /// <summary>
        /// Derives the select-all tri-state from the count. The combo holds n paths plus the none
        /// and load entries, so the limit is n−1. With n = 4: a count of 0 gives unchecked, 1 to 3
        /// gives indeterminate, and 4 gives checked.
        /// </summary>
        private void SynchronizeSelectOrUnselectAllPathesState() {
            if (PathCountSelected == 0) {
                selectUnselectAllOption.IsWPFOverlayPathSelected = false;
            } else if(PathCountSelected <= comboxBoxPathSelection.Items.Count -3) {
                selectUnselectAllOption.IsWPFOverlayPathSelected = null;
            } else {
                selectUnselectAllOption.IsWPFOverlayPathSelected = true;
            }
        }

        /// <summary>
        /// Sets every path entry in the overlay selector to one state and keeps OverlayPathes equal
        /// to that set, without adding duplicates.
        /// </summary>
        private void SelectOrUnselectAllPathes(bool trueIfSelectAllFalseOtherwise) {
            if (pathVisualizerWPF.OverlayPathes == null)
                pathVisualizerWPF.OverlayPathes = new List<JawMovementPath>();

            foreach (var item in pathVisualizerOverlaySelector.Items) {
                ComboJawMovementPath pathItem = item as ComboJawMovementPath;
                if (pathItem != null && pathItem.path!=null) {
                    pathItem.IsWPFOverlayPathSelected = trueIfSelectAllFalseOtherwise;
                    if (trueIfSelectAllFalseOtherwise) {
                        if(!pathVisualizerWPF.OverlayPathes.Contains(pathItem.path))
                            pathVisualizerWPF.OverlayPathes.Add(pathItem.path);
                    } else {
                        pathVisualizerWPF.OverlayPathes.Remove(pathItem.path);
                    }
                }
                // The select-all entry is written only when its state differs from the target.
                // Writing an equal value would still raise PropertyChanged.
                if ("SelectUnselectAll".Equals(pathItem.Name)) {
                    //set check mark accordingly, but never recurse back
                    if (pathItem.IsWPFOverlayPathSelected != null && ((bool)pathItem.IsWPFOverlayPathSelected) == trueIfSelectAllFalseOtherwise) {
                        continue;
                    }
                    pathItem.IsWPFOverlayPathSelected = trueIfSelectAllFalseOtherwise;
                }
            }

            if (trueIfSelectAllFalseOtherwise) {
                // The count excludes only the select-all entry from the selector's items.
                PathCountSelected = pathVisualizerOverlaySelector.Items.Count - 1;
            } else {
                PathCountSelected = 0;
            }
        }
        
        /// <summary>
        /// Checking include-selected opens the 2D inspection panel where the overlays are shown.
        /// </summary>
        private void checkBoxImprintIncludeSelected_Checked(object sender, RoutedEventArgs e) {
            expanderInspect2d.IsExpanded = true;
        }

        /// <summary>
        /// Toggles the bite-decoration mesh. A non-negative step is set to -1 and back afterwards,
        /// so it is applied again with the new decoration state.
        /// </summary>
        private void cbVisualizeDevice_CheckedChanged(object sender, RoutedEventArgs e) {
            int jawMovementStep = this.CurrentJawMovementStep;
            if (jawMovementStep >= 0) {
                CurrentJawMovementStep = -1;
            }
            JawRegistrationProcessor.SetBiteDecorationEnabled(this.Jaw, (cbVisualizeDevice.IsChecked ?? false));            
            if (jawMovementStep != CurrentJawMovementStep) {
                CurrentJawMovementStep = jawMovementStep;
            }
        }

        private async void checkBoxShowImprint_CheckedUnchecked(object sender, RoutedEventArgs e) {
            await ShowOrHideImprint(checkBoxShowImprint.IsChecked ?? false);            
        }

        /// <summary>
        /// this is practically the opposite of the processors "insertArticulatorImprint"-methods
        /// </summary>
        void ClearImprintMeshes() {
            // Empties the imprint mesh of each movement type on the jaw and removes it from its
            // visibility group. The result objects themselves stay on the jaw.
            if (Jaw != null && Jaw.ArticulatorResults != null) {
                using (new DentalBaseDotNet.HourGlassHolder()) {
                    foreach (ArticulatorMovementType type in ArticulatorMovementTypeCollection.JawMovementPathData) {
                        if (Jaw.ArticulatorResults.ContainsKey(type)) {
                            ArticulatorResult articulatorResult = Jaw.ArticulatorResults[type];
                            if (articulatorResult != null && articulatorResult.DynamicImprintRangeImage != null) {
                                articulatorResult.DynamicImprintRangeImage.ClearMesh();
                                articulatorResult.DynamicImprintRangeImage.VisibilityGroupName= null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides every imprint result on the jaw on a worker thread. When showing, it
        /// displays a cancellable hourglass. It returns true when at least one imprint object came
        /// back. Without a jaw or results it only returns true.
        /// </summary>
        private async Task<bool> ShowOrHideImprint(bool show) {
            if (Jaw != null && Jaw.ArticulatorResults != null) {
                List<ArticulatorMovementType> all = ArticulatorMovementTypeCollection.JawMovementPathData.Where(t => Jaw.ArticulatorResults.ContainsKey(t)).ToList();
                using (new DentalBaseDotNet.HourGlassHolder()) {
                    Window mainWindow = Window.GetWindow(this);
                    using (AsyncAwaitHelper asyncAwaitHelper = new AsyncAwaitHelper(this.Dispatcher)) {
                        this.IsEnabled = false;
                        try {
                            if (show) {
                                asyncAwaitHelper.ShowHourGlass(mainWindow, true, ConfigBase.Translation["VirtualJawImprints"], canCancel: true);
                            }
                            return await asyncAwaitHelper.callFuncAsync(() => {
                                Dictionary<ArticulatorMovementType, ViewerObject> art = ArticulatorProcessorControl.ShowHideArticulatorVirtualImprint(Scene, Jaw, show, all, asyncAwaitHelper._watchDog);
                                return art != null && art.Count > 0;
                            });
                        } catch (UserBreakException exe) {
                            if (show) {
                                // meaning we had removed some of the articulators from the viewer in between, stop that too
                                ArticulatorProcessorControl.ShowHideArticulatorVirtualImprint(Scene, Jaw, false, null, null);
                            }
                        } finally {
                            this.IsEnabled = true;
                        }
                    }
                }
            }
            return true;
        }
        

        

        /// <summary>
        /// Detaches and disposes the reference copy of the lower jaw made by setAsReference_Click.
        /// </summary>
        public void ClearReferenceVisualizer() {
            if (referenceVisualizer != null) {
                referenceVisualizer.IsAddedToViewer = false;
                referenceVisualizer.Dispose();
                referenceVisualizer = null;
            }
        }

        

        /// <summary>
        /// Stores the current step as the reference and replaces any earlier reference copy. The
        /// new copy contains every visible lower-jaw part, drawn at 30% opacity.
        /// </summary>
        private void setAsReference_Click(object sender, RoutedEventArgs e) {
            referenceStep = CurrentJawMovementStep;
            rotationHelp.Text = ConfigBase.Translation["ShowRotationAxisHelpReference"];
            if (referenceVisualizer != null) {
                referenceVisualizer.IsAddedToViewer = false;
                referenceVisualizer.Dispose();
            }
            referenceVisualizer = new ToothPart(ToothPartType.LaserMarker, Jaw.AllParts[0].Scene);
            foreach (ToothPart part in Jaw.AllParts) {
                if (part.IsLower == true && part.Visible) {
                    referenceVisualizer.CopyIntoMesh(part);
                }
                referenceVisualizer.Opacity = 0.3f;
                referenceVisualizer.IsAddedToViewer = true;
            }
        }

        /// <summary>
        /// Turns every upper-jaw part about the fitted axis by the slider's angle, converted from
        /// degrees to radians. The signed angle is added to offsetAngleUpperJaw so a reset can undo
        /// it; for example, 5° adds ±0.0873 rad.
        /// </summary>
        private void applyRotationUpper_Click(object sender, RoutedEventArgs e) {
            if (!IsShowRotationAxisAllowed || !IsShowRotationAxisPossible)
                return;
            if (axis_solver == null) {
                throw new NullReferenceException($"{nameof(axis_solver)}=null");
            }

            // The sign is +1 when lastRotationAxis points along +x and −1 otherwise; a NaN axis
            // also gives −1.
            double modifier = lastRotationAxis.Dot(new Vec3(1,0,0)) > 0 ? 1 : -1;
            offsetAngleUpperJaw += modifier * (double)rotateUpperSlider.Value * Math.PI / 180;
            // The rotation passes through the solver's axis position, so parts turn about the
            // fitted axis and not about the origin.
            Matrix4 matrix = Matrix4.Rotation(axis_solver.getAxisDirection(), modifier * ((double)rotateUpperSlider.Value * Math.PI / 180), axis_solver.getAxisPosition());
            using (new DentalBaseDotNet.HourGlassHolder()) {//this can take a while. show feedback to prevent unncessary clicking
                foreach (ToothPart t in Jaw.AllParts) {
                    if (t.IsUpper == true) {
                        //do not use relative matrices here, instead perform transformation on _all_ teeth at once. It can lead to errors easily in the UI if for instance some tooth was loaded slighly after a positioning calculation (in this scnario results in a seemingly half-moving set of teeth).
                        t.MatrixToWorld = t.MatrixToWorld * matrix;
                        t.ApplyTransformationToMeshAndToothPartAxes();
                    }
                }
            }
        }

        private void resetRotationUpper_Click(object sender, RoutedEventArgs e) {
            ResetAxisSolverRotationToZero();
        }

        /// <summary>
        /// Undoes the accumulated upper-jaw rotation by turning back by −offsetAngleUpperJaw about
        /// the current solver axis. It must run while that solver is still in place. Without a
        /// solver, or with a zero or NaN angle, nothing changes and the offset is kept.
        /// </summary>
        public void ResetAxisSolverRotationToZero() {
            if (axis_solver != null && !double.IsNaN(offsetAngleUpperJaw) && offsetAngleUpperJaw != 0) {
                Matrix4 matrix = Matrix4.Rotation(axis_solver.getAxisDirection(), -offsetAngleUpperJaw, axis_solver.getAxisPosition());
                using (new DentalBaseDotNet.HourGlassHolder()) {//this can take a while. show feedback to prevent unncessary clicking
                    foreach (ToothPart t in Jaw.AllParts) {
                        if (t.IsUpper == true) {
                            //do not use relative matrices here, instead perform transformation on _all_ teeth at once. It can lead to errors easily in the UI if for instance some tooth was loaded slighly after a positioning calculation (in this scnario results in a seemingly half-moving set of teeth).
                            t.MatrixToWorld = t.MatrixToWorld * matrix;
                            t.ApplyTransformationToMeshAndToothPartAxes();

                        }
                    }
                }
                // The offset is cleared only after a rotation was actually undone.
                offsetAngleUpperJaw = 0;
            }
        }

        #region Remove Intersections
        private DentalProcessors.RemoveIntersectionsBetweenJawScanData_Result _intersectionRemovalSimulationResult = null;
        private DentalProcessors.RemoveIntersectionsBetweenJawScanData_Result _intersectionRemovalResult = null;
        private bool _removingIntersections = false;

        /// <summary>
        /// Do potentially long running async operation of removing intersections. Possibly displaying an abort option to the user.
        /// </summary>
        private async Task RemoveIntersectionsBetweenJawScanData() {
            
            // Runs only once per result. The again button disposes the stored results first to
            // force a new run.
            if (_intersectionRemovalSimulationResult != null) {
                //already did it. ignore                          
                return;
            }            
            // This flag keeps OnJawMovementLockChanged from disabling the whole control because of
            // the lock taken below. The helper disables only the listed panels.
            _removingIntersections = true;
            using (AsyncAwaitHelper aw = new AsyncAwaitHelper(Dispatcher)) {
                using (new JawMovementLock()) {
                    try {
                        aw.HelperControl = removeIntersectionsAsyncAwaitHelperControl;
                        aw.HideTheseControlsWhileRunning = new List<FrameworkElement> { removeIntersectionsInfoPanel };
                        aw.DisableTheseControlsWhileRunning = new List<FrameworkElement> { moveTypePanel, sliderPanel, imprintPanel,showRotationAxisExpander,expanderInspect2d };
                        // The check and the removal run only inside the wizard with the setting
                        // on. Otherwise the method only updates the panels and markers.
                        if (ApplicationSettings.JawMovementPathControlRemovesIntersectionsInWizard && IsInWizard) {
                            //we need to show the panel again because it might have been reset
                            RemoveIntersectionsGroupVisible = true;

                            aw.WatchDog.MainStepLabel = ConfigBase.Translation["JawMovementPathControl.CheckIntersections"];
                            //distance check with full hour glass. No removal.
                            _intersectionRemovalSimulationResult = await aw.callFuncAsync(() => {
                                // The first pass is a simulation that only measures the
                                // intersection depth.
                                return ArticulatorProcessor.RemoveIntersectionsBetweenJawScanData(Jaw, true, true, false, aw.WatchDog);
                            });

                            double angleDeformation = _intersectionRemovalSimulationResult.IntersectionMaxDeformation ?? 0;                            
                            // The real removal runs only when the simulated maximum deformation
                            // lies strictly between the low and high thresholds. With thresholds
                            // of 0.05 and 1, a value of 0.3 is removed, while 1.2 triggers the
                            // warning branch.
                            if(angleDeformation> ApplicationSettings.JawMotionRemoveIntersectionsFromJawsIgnoreTooLowValue && angleDeformation < ApplicationSettings.JawMotionRemoveIntersectionsFromJawsIgnoreTooHighValue) {

                                //do the removal, to avoid unneeded copying we ignore the maximum intrusion setting the first time we are doing this => the result is free of error earlier
                                aw.WatchDog.MainStepLabel = ConfigBase.Translation["JawMovementPathControl.RemoveIntersections"];
                                RemoveIntersectionsBetweenJawScanData_Result result = await aw.callFuncAsync(() => {
                                    return ArticulatorProcessor.RemoveIntersectionsBetweenJawScanData(Jaw, false, false, false, aw.WatchDog);
                                });
                                _intersectionRemovalResult = result;

                                foreach (ToothPart part in Jaw.AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw)) {
                                    // Backing up the deformed scan data follows right after the
                                    // removal.
                                    part.Backup_StoreData(true);
                                }
                                //decide what to display in dialog
                                double maxShiftAllowed = Math.Max(ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValue, ApplicationSettings.ThresholdDistanceBetweenJaws);
                                // A removal that failed and left more than the allowed distance
                                // shows both the deformation and the remaining distance, and marks
                                // the intersections on both jaws. Any other real removal shows
                                // only the deformation.
                                if (!result.SimulationOnly && !result.IntersectionRemovalSuccess.GetValueOrDefault(false) && result.IntersectionRemovalFailedRemainingDistance != null && result.IntersectionRemovalFailedRemainingDistance > maxShiftAllowed) {
                                    removeIntersectionsInfo.Text = ConfigBase.Translation.StringFormat("JawMovementPathControl.JawIntrusionDistanceRemovalIfErrorRemaining",
                                        UserInputFloat.ToString(result.IntersectionMaxDeformation.Value, 2),
                                        UserInputFloat.ToString(result.IntersectionRemovalFailedRemainingDistance.Value, 2));
                                    RemoveIntersectionsGroupVisible = true;
                                    result.CreateIntersectionMarker(Jaw.SceneOfFirstPart, true);
                                    result.CreateIntersectionMarker(Jaw.SceneOfFirstPart, false);

                                } else if (!result.SimulationOnly) {
                                    removeIntersectionsInfo.Text = ConfigBase.Translation.StringFormat("JawMovementPathControl.JawIntrusionDistanceRemovalOnSuccess", UserInputFloat.ToString(result.IntersectionMaxDeformation.Value, 2));
                                    RemoveIntersectionsGroupVisible = true;
                                }                                
                              
                            } else if (angleDeformation >= ApplicationSettings.JawMotionRemoveIntersectionsFromJawsIgnoreTooHighValue) {
                                DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation.StringFormat("JawMovementPathControl.RemoveIntersections.TooExtreme", UserInputFloat.ToString(_intersectionRemovalSimulationResult.IntersectionMaxDeformation.Value, 2)),
                                    ConfigBase.Translation["JawMovementPathControl.RemoveIntersections.TooExtreme.Title"],
                                    MessageBoxImage.Warning,autoHide:true);
                                // Hiding the group also drops _intersectionRemovalResult through
                                // its setter. The warning markers therefore come from the
                                // simulation result.
                                RemoveIntersectionsGroupVisible = false;
                                _intersectionRemovalSimulationResult.CreateIntersectionMarker(Jaw.SceneOfFirstPart, true);
                                _intersectionRemovalSimulationResult.CreateIntersectionMarker(Jaw.SceneOfFirstPart, false);
                            } else {
                                RemoveIntersectionsGroupVisible = false;
                            }
                        }
                        removeIntersectionsAppliedPanel.Visibility = Visibility.Visible;
                        removeIntersectionsCanceledPanel.Visibility = Visibility.Hidden;
                    } catch (UserBreakException uex) {
                        removeIntersectionsCanceledPanel.Visibility = Visibility.Visible;
                        removeIntersectionsAppliedPanel.Visibility = Visibility.Hidden;
                    } finally {
                        // UI updates are skipped once the control is disposed. In that case
                        // _removingIntersections stays set.
                        if (!this.wasDisposed) {
                            RaisePropertyChanged(nameof(IntersectionMarkersExisting));
                            // The checkbox and the marker visibility are both set to the inverse
                            // of "markers exist", so the two stay in step.
                            cb_anatomicDistanceFalseColorBar.IsChecked = !IntersectionMarkersExisting;

                            anatomicDistanceFalseColorBar.MaxValue = ApplicationSettings.ArticulatorSupportRemoveIntersectionsMaxDistanceVisualization;
                            ToggleIntersectionMarkers(!IntersectionMarkersExisting);
                            _removingIntersections = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverts the mesh deformations and forgets both results. The next call to
        /// RemoveIntersectionsBetweenJawScanData then runs from the start.
        /// </summary>
        private void UndoRemoveScandataIntersections_Click(object sender, RoutedEventArgs e) {
            if (_intersectionRemovalResult != null) {
                _intersectionRemovalResult.UndoDeformationsOnMeshes();   //undo the deformations, indeed, not an intersection removal                                         
                _intersectionRemovalResult.Dispose();
                _intersectionRemovalResult = null;
            }
            if (_intersectionRemovalSimulationResult != null) {
                _intersectionRemovalSimulationResult = null;
            }
            removeIntersectionsCanceledPanel.Visibility = Visibility.Visible;
            removeIntersectionsAppliedPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Disposes both results and runs the check and removal again from the start.
        /// </summary>
        private async void RemoveScandataIntersectionsAgain_Click(object sender, RoutedEventArgs e) {
            if (_intersectionRemovalResult != null) {
                _intersectionRemovalResult.Dispose();
                _intersectionRemovalResult = null;
            }
            if (_intersectionRemovalSimulationResult != null) {
                _intersectionRemovalSimulationResult.Dispose();
                _intersectionRemovalSimulationResult = null;
            }
            await RemoveIntersectionsBetweenJawScanData();
        }

        public bool IntersectionMarkersExisting {
            get {
                return IntersectionMarkers.Count() > 0;
            }
        }

        /// <summary>
        /// Markers from a real removal take precedence over simulation markers. With neither
        /// result, the list is empty.
        /// </summary>
        public IEnumerable<ViewerObject> IntersectionMarkers {
            get {
                if(this._intersectionRemovalResult != null) {
                    return _intersectionRemovalResult.IntersectionMarkersCreated;
                }else if(this._intersectionRemovalSimulationResult != null) {
                    return _intersectionRemovalSimulationResult.IntersectionMarkersCreated;
                }
                return new List<ViewerObject>();
            }
        }

        /// <summary>
        /// Shows or hides every intersection marker. Shown markers get at least 20% opacity. The
        /// first viewer found is redrawn once at the end.
        /// </summary>
        private void ToggleIntersectionMarkers(bool onOff) {
            Viewer viewerUsed = null;
            foreach (var r in IntersectionMarkers) {
                if (viewerUsed == null && r.Viewer != null) {
                    viewerUsed = r.Viewer;
                }
                if (onOff) {
                    r.Visible = true;
                    r.Opacity = Math.Max(r.Opacity, 0.2);
                } else {
                    r.Visible = false;
                }
            }
            if (viewerUsed != null) {
                viewerUsed.EnforceDrawNow();
            }
        }

        /// <summary>
        /// switch on or off object markers.
        /// </summary>
        private void cb_anatomicDistanceFalseColorBar_CheckedChanged(object sender, RoutedEventArgs e) {
            if (wasDisposed) return;
            ToggleIntersectionMarkers(cb_anatomicDistanceFalseColorBar.IsChecked ?? false);
        }


        /// <summary>
        /// Visibility of the intersection panel. Hiding it also drops the removal result without
        /// undoing it, so the undo button has nothing left to revert.
        /// </summary>
        public bool RemoveIntersectionsGroupVisible {
            get {
                return removeIntersectionsGroup.Visibility == Visibility.Visible;
            }
            set {
                removeIntersectionsGroup.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                //fine, we have the member in case we want to come the whole way back.
                if (!value) {
                    _intersectionRemovalResult = null;
                }
            }
        }
        #endregion remove intersection
        //handle abortion of loading if the user chose cancel in browser dialog - or even ignoring that (repeat until being abort)
        private void IJawMovementControl_Loaded(object sender, RoutedEventArgs e) {
            // Handles a cancel that happened before the control was loaded, when CloseMe was
            // skipped because IsLoaded was false.
            if (_abortLoadingRequested) {
                CloseMe();
                return;
            }
        }

        /// <summary>
        /// Opening or closing the rotation-axis panel undoes the upper-jaw rotation. Opening draws
        /// the axis and shows the ghost if it is checked; closing removes the axis and hides the
        /// ghost.
        /// </summary>
        private void showRotationAxisExpander_ExpandedOrCollapsed(object sender, RoutedEventArgs e) {
            ResetAxisSolverRotationToZero();
            if(axis_solver != null) {
                if (IsShowRotationAxisEnabled) {
                    drawSolverAxis();
                    if (showGhostCheckBox.IsChecked == true && jawGhost != null) {
                        jawGhost.Visible = true;
                        jawGhost.IsAddedToViewer = true;
                    }
                } else {
                    ClearSolverAxisMarker();
                    if (jawGhost != null) {
                        jawGhost.Visible = false;
                        jawGhost.IsAddedToViewer = false;
                    }
                }
            }
        }

        private void CloseMe() {
            Window w = Window.GetWindow(this);
            if (w!=null) {
                w.Close();
            }
        }

        /// <summary>
        /// Reads the marker render mode once and caches it. Values outside 0 and 1 are logged and
        /// replaced by 1.
        /// </summary>
        private int GetRenderMode() {
            if (solverMarkerRenderMode < 0) {
                if(ApplicationSettings.JawMovementVisualizationRenderMode < 0 || ApplicationSettings.JawMovementVisualizationRenderMode > 1) {
                    ErrorReporting.AddSessionEvent("Invalid setting for JawMovementVisualizationRenderMode. Falling back to JawMovementVisualizationRenderMode=1");
                    solverMarkerRenderMode = 1;
                } else {
                    solverMarkerRenderMode = ApplicationSettings.JawMovementVisualizationRenderMode;
                }
            }
            return solverMarkerRenderMode;
        }

        private void showGhost_Checked(object sender, RoutedEventArgs e) {
            jawGhost.Visible = true;
            jawGhost.IsAddedToViewer = true;            
        }
        /// <summary>
        /// Hiding the ghost also removes the solver debug markers, and with them the per-step fit
        /// markers.
        /// </summary>
        private void showGhost_Unchecked(object sender, RoutedEventArgs e) {
            jawGhost.Visible = false;
            jawGhost.IsAddedToViewer = false;            
            ClearSolverStepMarkers();
        }
        /// <summary>
        /// Rebuilds the solver after the point source or the second-axis option changes. The
        /// rotation is undone about the old axis and the old markers are removed before the new
        /// solver replaces the old one.
        /// </summary>
        private void useBoundingBox_or_secondAxis_Checked(object sender, RoutedEventArgs e) {
            ResetAxisSolverRotationToZero();
            ClearSolverAxisMarker();
            ClearSolverStepMarkers();
            initializeAxisSolver();
            if (IsShowRotationAxisEnabled) {
                drawSolverAxis();
            }
        }
    }
}
