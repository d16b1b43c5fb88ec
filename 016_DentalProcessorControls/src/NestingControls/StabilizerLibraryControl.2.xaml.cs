/*
 * Lists the stabilizer library for picking one, previews the chosen mesh in a secondary 3D view
 * beside the reconstruction and material block, and on accept adds it to the nesting as a
 * Stabilizer. The parameterless constructor scans the configured library folder for .png files and
 * top-level group folders. The full constructor sets up the scene and works out a starting
 * pedestal point and axes. Each combo-box selection then runs LoadStabilizerFile, which places the
 * mesh using that state and makes it draggable. The pose of the outgoing mesh is kept in
 * stabilizerAxisX/Y, stabilizerPedestalPoint and LastStabilizerMatrix, so the next file starts
 * where the previous one was left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DentalData;
using DentalHelperLib;
using DentalHelperLib.Interface;
using DentalNesting;
using DentalConfig;
using Vec3 = DentalBaseDotNet.Vec3;
using Matrix4 = DentalBaseDotNet.Matrix4;

namespace DentalProcessorControls.NestingControls
{
    public partial class StabilizerLibraryControl : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Passed to each LibraryItem when it is built, so setting Title after construction does
        /// not change items that already exist.
        /// </summary>
        private string _title = ConfigBase.Translation["Nesting.StabilizerLibraryControl.ItemTitle"];
        /// <summary>
        /// Every item from every group, filled once during construction; LibraryItems filters this
        /// list on each read.
        /// </summary>
        private readonly List<LibraryItem> _libraryItems = new List<LibraryItem>();
        /// <summary>
        /// The first entry is always the "All" sentinel, followed by one relative name per
        /// top-level subdirectory of LibDir.
        /// </summary>
        private readonly List<string> _filterGroups = new List<string>();

        private SecondarySceneViewControl secondaryView;
        private DentalBaseDotNet.ViewerObject ReconstructionInSecondaryView;
        private DentalBaseDotNet.ViewerObject BlankInSecondaryView;
        /// <summary>
        /// The mesh currently previewed and freeformed; it is null when nothing is loaded or the
        /// last load failed.
        /// </summary>
        private DentalBaseDotNet.ViewerObject NewStabilizer;

        public DentalNesting.Reconstruction Reconstruction;
        public DentalNesting.Nesting Nesting;

        private const string _allGroups = "All";

        public StabilizerLibraryControl()
        {
            // Both lists are filled before InitializeComponent, so they already hold their entries
            // when the XAML elements are created; both read LibDir, which throws if the setting is
            // empty or the folder is missing, so construction fails in that case.
            InitLibraryItems();
            InitFilterGroups();

            InitializeComponent();
            DentalConfig.VisualTreeConfigurator.Walk(this);

            // Comes from the control's resources, and the Viewer property reads through it.
            secondaryView = FindResource("secondaryView") as SecondarySceneViewControl;
        }

        private void InitLibraryItems()
        {
            string LibDir = this.LibDir;
            // The search is recursive, so previews in nested folders below a group folder also
            // become items.
            foreach (string filename in Directory.GetFiles(LibDir, "*.png", SearchOption.AllDirectories))
            {
                _libraryItems.Add((new LibraryItem(LibDir, filename, Title)));
            }
        }

        private void InitFilterGroups()
        {
            string LibDir = this.LibDir;
            _filterGroups.Add(_allGroups);
            foreach (string directory in Directory.GetDirectories(LibDir, "*", SearchOption.TopDirectoryOnly))
            {
                // Strips the library path and any leading separator, e.g. LibDir "C:\Lib" and
                // directory "C:\Lib\Molars" give the group name "Molars".
                _filterGroups.Add(directory.Replace(LibDir, "").TrimStart('\\').TrimStart('/'));
            }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public List<LibraryItem> LibraryItems
        {
            get
            {
                // A null selection yields this empty list; "All" returns the internal list itself,
                // and any other group returns a new list of the items whose StabilizerFileName
                // contains LibDir combined with the group name, e.g. "C:\Lib\Molars".
                List<LibraryItem> list = new List<LibraryItem>();
                var selectedItem = cbFilterGroups.SelectedItem as string;
                if (selectedItem == null) return list;

                if (selectedItem == _allGroups)
                {
                    return _libraryItems;
                }
                string LibDir = this.LibDir;
                foreach (LibraryItem item in _libraryItems)
                {
                    if (item.StabilizerFileName.Contains(Path.Combine(LibDir, selectedItem)))
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
        }

        public List<string> FilterGroups
        {
            get { return _filterGroups; }
        }

        public void Dispose()
        {
            // The view is disposed first, then the key handlers are detached.
            if (secondaryView != null) secondaryView.Dispose();
            RegisterEvents(false);
        }

        public DentalBaseDotNet.Viewer Viewer
        {
            get
            {
                return secondaryView.SceneSecondary;
            }
        }

        /// <summary>
        /// Resolved again on every read: a relative setting is combined with the application
        /// LibDir, e.g. "Stabilizers" with "D:\Data" gives "D:\Data\Stabilizers"; an empty setting
        /// or a missing folder throws a translated message.
        /// </summary>
        public string LibDir
        {
            get
            {
                var nestingStabilizerLibraryDir = DentalData.Config.ApplicationSettings.NestingStabilizerLibraryDir;
                if (string.IsNullOrEmpty(nestingStabilizerLibraryDir))
                {
                    throw new Exception(ConfigBase.Translation["Nesting.StabilizerLibraryControl.InvalidNestingStabilizerLibraryDir"]);
                }
                if (!Path.IsPathRooted(nestingStabilizerLibraryDir))
                {
                    nestingStabilizerLibraryDir = Path.Combine(DentalData.Config.ApplicationSettings.LibDir, nestingStabilizerLibraryDir);
                }
                if (!Directory.Exists(nestingStabilizerLibraryDir))
                {
                    throw new Exception(ConfigBase.Translation["Nesting.StabilizerLibraryControl.DirectoryNotFound"] + nestingStabilizerLibraryDir);
                }

                return nestingStabilizerLibraryDir;
            }
        }

        public double CurrentViewRotationAngle
        {
            get
            {
                // The machine's view rotation plus the configured image rotation offset; the
                // machine part stays 0 when there is no machine descriptor.
                return _CurrentViewRotationAngle + DentalData.Config.ApplicationSettings.NestingStabilizerLibraryImageRotation;
            }
        }

        private double _CurrentViewRotationAngle;

        public StabilizerLibraryControl(DentalNesting.Reconstruction recForStabilizer, DentalNesting.Nesting Nesting, bool toggleBuccalSide, Vec3 StabilizerNextDirectionIfKnown, Vec3 StabilizerPedestalDirIfKnown, Vec3 StabilizerPedestalCenterIfKnown) : this()
        {
            this.Reconstruction = recForStabilizer;
            this.Nesting = Nesting;
            // Chaining to this() has already built the UI and resolved secondaryView, which must
            // exist before the scene is initialized here.
            secondaryView.InitializeSceneViewControl(recForStabilizer.Scene, null, false, true, IntPtr.Zero, true);
            if (Nesting.MaterialBlock != null)
            {
                BlankInSecondaryView = secondaryView.AddObject(Nesting.MaterialBlock);
            }
            ReconstructionInSecondaryView = secondaryView.AddObject(recForStabilizer);
            ReconstructionInSecondaryView.ZoomToObject();
            // After zooming to the reconstruction, the secondary scene takes the primary scene's
            // view definition.
            secondaryView.SceneSecondary.ViewDefinition = secondaryView.ScenePrimary.ViewDefinition;
            if (BlankInSecondaryView != null)
            {
                BlankInSecondaryView.SetRenderEffectFrom(Nesting.MaterialBlock, true);
                BlankInSecondaryView.FlatShadingOnly = Nesting.MaterialBlock.FlatShadingOnly;
                BlankInSecondaryView.FlatShadingOnlyParameter = Nesting.MaterialBlock.FlatShadingOnlyParameter;
            }
            if (Nesting != null && Nesting.CurrentMachineDescriptor != null)
            {
                _CurrentViewRotationAngle = Nesting.CurrentMachineDescriptor.ViewRotationAngle;
            }
            ReconstructionInSecondaryView.SetRenderEffectFrom(recForStabilizer, true);
            ReconstructionInSecondaryView.FlatShadingOnly = recForStabilizer.FlatShadingOnly;
            ReconstructionInSecondaryView.FlatShadingOnlyParameter = recForStabilizer.FlatShadingOnlyParameter;
            // The given axes are used only if all three values are valid: both directions finite
            // and non-zero, and the center finite; otherwise a temporary stabilizer computes them.
            if (StabilizerNextDirectionIfKnown.isNaN_Or_Infinity || StabilizerNextDirectionIfKnown.isZeroVector ||
                                         StabilizerPedestalDirIfKnown.isNaN_Or_Infinity || StabilizerPedestalDirIfKnown.isZeroVector ||
                                         StabilizerPedestalCenterIfKnown.isNaN_Or_Infinity)
            {
                using (DentalBaseDotNet.HourGlassHolder hgh = new DentalBaseDotNet.HourGlassHolder()) {
                    // If no usable supports are found, the exception is swallowed and the fields
                    // keep their "unknown" defaults; LoadStabilizerFile then falls back to the
                    // reconstruction location and AxisY. Any other error is reported and handled
                    // the same way.
                    try
                    {
                        // The temporary stabilizer exists only to read its computed directions and
                        // center, and it is disposed right after.
                        using (Stabilizer temporaryStabilizer = new Stabilizer(recForStabilizer, recForStabilizer.Nesting, toggleBuccalSide, StabilizerNextDirectionIfKnown))
                        {
                            stabilizerAxisX = temporaryStabilizer.StabilizerDirectionUsedForCalculation;
                            stabilizerAxisY = temporaryStabilizer.StabilizerDirectionUsedForCalculationPedestalDir;
                            stabilizerPedestalPoint = temporaryStabilizer.StabilizerDirectionUsedForCalculationPedestalCenter;
                        }
                    }
                    catch (Stabilizer.DidNotFindUsableSupportsException)
                    {
                    }
                    catch (Exception e)
                    {
                        ErrorReporting.HandleException(new Exception("Error creating dynamic template stabilizer before loading from library", e));
                    }
                }
            }
            else
            {
                stabilizerAxisX = StabilizerNextDirectionIfKnown;
                stabilizerAxisY = StabilizerPedestalDirIfKnown;
                stabilizerPedestalPoint = StabilizerPedestalCenterIfKnown;
            }
        }

        private void LoadStabilizerFile(string filename)
        {
            // The outgoing mesh's pose is saved before disposal so the next file opens in the same
            // place.
            if (NewStabilizer != null && NewStabilizer.TriangleCount > 0)
            {
                RememberStabilizerSettingsForNext();
                NewStabilizer.Dispose();
                NewStabilizer = null;
            }
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    NewStabilizer = new DentalBaseDotNet.ViewerObject(Viewer, filename, true, false);
                    // An empty mesh counts as a failed load; the catch below disposes it and shows
                    // the error message.
                    if (NewStabilizer.TriangleCount == 0)
                    {
                        throw new Exception(ConfigBase.Translation["Nesting.StabilizerLibraryControl.ErrorNoTrianglesInMesh"]);
                    }

                    // Identity is stored as the starting library matrix;
                    // RememberStabilizerSettingsForNext multiplies it by MatrixToWorld to get the
                    // pose carried over.
                    NewStabilizer.SetMeshData_Matrix4("SubObject_StabilizerFromLibraryMatrix", DentalBaseDotNet.Matrix4.Identity);

                    // Records the file's own frame (O = Z, B = Y, M = X); after the user moves the
                    // mesh, B and M are read back as stabilizerAxisY and stabilizerAxisX.
                    NewStabilizer.SetMeshData_Direction("SubObject_AxisO", Vec3.AxisZ, true, true);
                    NewStabilizer.SetMeshData_Direction("SubObject_AxisB", Vec3.AxisY, true, true);
                    NewStabilizer.SetMeshData_Direction("SubObject_AxisM", Vec3.AxisX, true, true);
                    // The anchor is the object's location projected onto the bounding-box plane
                    // selected by -Y; the placement below moves this point onto the pedestal
                    // point.
                    NewStabilizer.SetMeshData_Point("SubObject_CenterOfBottom", NewStabilizer.GetBoundingBoxO_XY(Vec3.AxisZ, Vec3.AxisX).GetPlane(-Vec3.AxisY).projectPoint(NewStabilizer.Location), true);
                    NewStabilizer.SetMeshData_Int("SubObject_StabilizerFlags", 0);
                    NewStabilizer.SetMeshData_Int("SubObject_StabilizerLoadedFromLibrary", 1);
                    NewStabilizer.SetMeshData_String("SubObject_StabilizerLoadedFromLibraryFileName", filename);

                    NewStabilizer.SetSurfaceLabelToMesh(DentalBaseDotNet.SurfaceType.Stabilizer);


                    // Fallbacks when no placement could be computed: the reconstruction's location
                    // as pedestal point and the world Y axis as pedestal direction.
                    if (stabilizerPedestalPoint.isNaN_Or_Infinity) stabilizerPedestalPoint = ReconstructionInSecondaryView.Location;
                    if (stabilizerAxisY.isNaN_Or_Infinity || stabilizerAxisY.isZeroVector) stabilizerAxisY = Vec3.AxisY;

                    // Turns the file's Y axis toward stabilizerAxisY and shifts its bottom center
                    // onto the pedestal point.
                    NewStabilizer.MatrixToWorld *= Matrix4.Rotation(Vec3.AxisY, stabilizerAxisY) * Matrix4.Translation(stabilizerPedestalPoint - NewStabilizer.GetMeshData_Point("SubObject_CenterOfBottom", true).Value);

                    // From the second load on, the remembered full matrix replaces the computed
                    // placement, so switching files keeps the user's pose; the initial Zero matrix
                    // leaves the first load on the computed placement.
                    if (!LastStabilizerMatrix.isNaN_Or_Infinity && !LastStabilizerMatrix.isZero) NewStabilizer.MatrixToWorld = LastStabilizerMatrix;

                    NewStabilizer.ApplyTransformationToMesh();

                    if (Nesting.MaterialBlock != null)
                    {
                        // Moves the stabilizer along Z so its top ends gapFromRec below the block
                        // top, e.g. block max z 10, stabilizer max z 12, gap 1 gives a shift of 10
                        // - 12 - 1 = -3 and a top at 9; a NaN parameter skips this.
                        double gapFromRec = Nesting.GetNestingParameterOrDefault(NestingParam.StabilizerDistanceToReconstructionAlongZ);
                        if (!double.IsNaN(gapFromRec))
                        {
                            NewStabilizer.MatrixToWorld *= Matrix4.Translation(Vec3.AxisZ * (Nesting.MaterialBlock.BoundingBox.Max.z - NewStabilizer.BoundingBox.Max.z - gapFromRec));
                            NewStabilizer.ApplyTransformationToMesh();
                        }
                    }
                    NewStabilizer.ZoomOutUntilCompletelyVisible();
                    NewStabilizer.FlatShadingOnly = true;
                    NewStabilizer.FlatShadingOnlyParameter = 1;
                    SetFreeformSettingsMoveAndRotate();
                }
                catch (Exception)
                {
                    // Any failure above, including the empty-mesh check, drops the partly set-up
                    // object so no half-placed mesh stays in the view.
                    if (NewStabilizer != null)
                    {
                        NewStabilizer.Dispose();
                        NewStabilizer = null;
                    }
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + filename);
                }
            }
        }

        private void RememberStabilizerSettingsForNext()
        {
            if (NewStabilizer != null && NewStabilizer.TriangleCount > 0)
            {
                // A missing library-matrix entry falls back to Zero, which makes the product zero;
                // LoadStabilizerFile then ignores it and places the next file from the axes and
                // pedestal point instead.
                LastStabilizerMatrix = (NewStabilizer.GetMeshData_Matrix4("SubObject_StabilizerFromLibraryMatrix") ?? Matrix4.Zero) * NewStabilizer.MatrixToWorld;
                stabilizerAxisX = NewStabilizer.GetMeshData_Direction("SubObject_AxisM", true).Value;
                stabilizerAxisY = NewStabilizer.GetMeshData_Direction("SubObject_AxisB", true).Value;
                stabilizerPedestalPoint = NewStabilizer.GetMeshData_Point("SubObject_CenterOfBottom", true).Value;
            }
        }

        /// <summary>
        /// NaN for the point and Zero for the axes mean "not known yet", matching the checks in the
        /// constructor and LoadStabilizerFile.
        /// </summary>
        private Vec3 stabilizerPedestalPoint = Vec3.NaN;
        private Vec3 stabilizerAxisX = Vec3.Zero;
        private Vec3 stabilizerAxisY = Vec3.Zero;
        /// <summary>
        /// Zero means no pose has been remembered yet.
        /// </summary>
        private Matrix4 LastStabilizerMatrix = Matrix4.Zero;

        private void SetFreeformSettingsMoveAndRotate()
        {
            // Returns without effect once the view is disposed or no mesh is loaded.
            if (Viewer == null || Viewer.IsDisposed || NewStabilizer == null) return;
            DentalBaseDotNet.FreeformSettings freeformSettings = DentalBaseDotNet.FreeformSettings.GetDefaultSettings();
            // Lets the left mouse button move and rotate the stabilizer along world Z, around the
            // object's center.
            freeformSettings.type = DentalBaseDotNet.FreeformType.Move_RotateUpperPart;
            freeformSettings.Direction = new Vec3(0.0, 0.0, 1.0);
            freeformSettings.DirectionType = ~DentalBaseDotNet.FreeformDirectionType.MachineDir;
            freeformSettings.CenterPointType = DentalBaseDotNet.FreeformCenterPointType.FreeformCenterPointType_ObjectsCenter;
            Viewer.FreeformSettings = freeformSettings;
            Viewer.FreeformButtons = DentalBaseDotNet.ViewerMouseButtons.Left;
            NewStabilizer.IsMouseCollider = DentalBaseDotNet.MouseColliderState.on;
            NewStabilizer.FreeformingAllowed = true;
        }

        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {

            Window w = Window.GetWindow(this);
            if (NewStabilizer != null)
            {
                // The current freeform transform is baked into the mesh first, so the copied mesh
                // and mesh data carry the final pose.
                NewStabilizer.ApplyTransformationToMesh();
                DentalNesting.Stabilizer stabilizer = new DentalNesting.Stabilizer(Nesting);
                stabilizer.SetMeshFrom(NewStabilizer, true, true);
                stabilizer.SetMeshData_FromMesh(NewStabilizer, true);

                ((Reconstruction)stabilizer).InitializeDefaults();                // Set Reconstruction Defaults
                stabilizer.FileName = NewStabilizer.FileName;

                Nesting.AddStabilizer(stabilizer, Reconstruction);
            }
            // The window closes whether or not a stabilizer was added, so accepting with nothing
            // loaded just closes it.
            if (w != null) { w.Close(); };
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbSender = sender as ComboBox;
            // The pose is saved before any change, so a cleared selection or the next load can
            // reuse it.
            if (NewStabilizer != null && NewStabilizer.TriangleCount > 0)
            {
                RememberStabilizerSettingsForNext();
            }
            if (cbSender == null || cbSender.SelectedItem == null)
            {
                if (NewStabilizer != null)
                {
                    RememberStabilizerSettingsForNext();
                    NewStabilizer.Dispose();
                    NewStabilizer = null;
                }
                return;
            }
            // Setting _elementSelected after the first load makes ctl_SizeChanged pin the
            // control's width.
            LoadStabilizerFile((cbSender.SelectedItem as LibraryItem).StabilizerFileName);

            _elementSelected = true;
        }

        private void FilterGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbSender = sender as ComboBox;
            if (cbSender == null || cbSender.SelectedItem == null)
            {
                return;
            }
            // Makes the binding re-read the filtered LibraryItems, then selects its first entry,
            // which raises ComboBox_SelectionChanged and loads that file.
            RaisePropertyChanged("LibraryItems");
            ComboBox_Loaded(cbLibraryItems,null);
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb == null)
                return;

            if (cb.HasItems)
            {
                // Selecting the first item triggers the selection handler; with no items the
                // selection is left as it is.
                cb.SelectedItem = cb.Items.GetItemAt(0);
            }
        }

        private void ctl_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                (sender as FrameworkElement).Loaded -= ctl_Loaded;
            }
            RegisterEvents(true);
        }

        private void RegisterEvents(bool register)
        {
            var w = Window.GetWindow(this);
            if (w != null && Viewer != null)
            {
                // Handlers are always removed first, so registering twice never attaches them
                // twice, and register=false only detaches; nothing happens without a window or
                // viewer.
                w.KeyDown -= new KeyEventHandler(w_KeyDown);
                Viewer.OnViewerKeyDown -= Viewer_OnViewerKeyDown;
                if (register)
                {
                    w.KeyDown += w_KeyDown;
                    Viewer.OnViewerKeyDown += Viewer_OnViewerKeyDown;
                }
            }
        }

        /// <summary>
        /// Keys pressed while the viewer has focus arrive as Windows Forms events: Return accepts
        /// like the button, Escape closes without adding anything, and events already handled are
        /// ignored.
        /// </summary>
        private void Viewer_OnViewerKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e == null || e.Handled) { return; };
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                buttonAccept_Click(null, null);
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                Window w = Window.GetWindow(this);
                if (w != null)
                {
                    w.Close();
                }
            }
        }

        /// <summary>
        /// The same Return/Escape handling for keys reaching the WPF window.
        /// </summary>
        private void w_KeyDown(object sender, KeyEventArgs e)
        {
            if (e == null || e.Handled) { return; };
            if (e.Key == Key.Return)
            {
                buttonAccept_Click(null, null);
            }
            else if (e.Key == Key.Escape)
            {
                Window w = Window.GetWindow(this);
                if (w != null)
                {
                    w.Close();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _elementSelected;
        private void ctl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // After the first selection the width is fixed to its current rendered value and no
            // longer follows the content size.
            if (_elementSelected)
            {
                Width = ActualWidth;
            }
        }
    }

    /// <summary>
    /// Each wheel notch moves the vertical offset by one unit, one item when content scrolls by
    /// items, instead of the default step of several lines.
    /// </summary>
    public class VirtualizingStackPanelSingleItemOnMouseScroll : VirtualizingStackPanel
    {
        public override void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + 1.0);
        }

        public override void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - 1.0 );
        }
    }
}
