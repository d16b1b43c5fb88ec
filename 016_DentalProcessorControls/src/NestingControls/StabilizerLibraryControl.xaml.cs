/*
 * Lets the user pick a stabilizer mesh from a folder library, place it against a reconstruction in
 * a secondary 3D view and add it to the nesting. Library items are built from the PNG files
 * anywhere under the library directory, and filter groups from its top-level folders, with an
 * "All" entry first. Picking a group refreshes the item list and selects its first entry, and
 * picking an item loads that mesh. Each loaded mesh is placed from a pedestal point and axes that
 * are passed in, computed once from a temporary dynamic stabilizer, or remembered from the mesh
 * shown before it. The user moves and rotates the mesh with the mouse, then the accept button or
 * Enter adds it to the nesting and closes the window, while Escape closes the window without
 * adding it.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalNesting;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// With logical scrolling the vertical offset counts items rather than pixels, so stepping it
    /// by 1 moves the list by one whole item per wheel notch.
    /// </summary>
    public class VirtualizingStackPanelSingleItemOnMouseScroll : VirtualizingStackPanel
    {
        public override void MouseWheelDown()
        {
            // when scrolling with mouse we do not want a scrolling speed depending on the height of the items.
            // so we artificially control it
            this.SetVerticalOffset(this.VerticalOffset + 1);
        }

        public override void MouseWheelUp()
        {
            // when scrolling with mouse we do not want a scrolling speed depending on the height of the items.
            // so we artificially control it
            this.SetVerticalOffset(this.VerticalOffset - 1);
        }
    }

    /// <summary>
    /// Interaction logic for StabilizerLibraryControl.xaml
    /// </summary>
    public partial class StabilizerLibraryControl : UserControl, IDisposable, INotifyPropertyChanged
    {
        SecondarySceneViewControl secondaryView;

        private string _title = ConfigBase.Translation["Nesting.StabilizerLibraryControl.ItemTitle"];

        private List<LibraryItem> _libraryItems = new List<LibraryItem>();

        /// <summary>
        /// This sentinel is always the first filter group, and selecting it returns the whole item
        /// list unfiltered.
        /// </summary>
        private const string _allGroups = "All";
        private List<string> _filterGroups = new List<string>();

        private ViewerObject ReconstructionInSecondaryView;
        private ViewerObject BlankInSecondaryView;
        private ViewerObject NewStabilizer;

        private double _CurrentViewRotationAngle = 0;

        /// <summary>
        /// NaN and zero vectors mean "unknown". LoadStabilizerFile replaces them with the
        /// reconstruction location and the Y axis.
        /// </summary>
        private Vec3 stabilizerPedestalPoint = Vec3.NaN;
        private Vec3 stabilizerAxisX = Vec3.Zero;
        private Vec3 stabilizerAxisY = Vec3.Zero;
        /// <summary>
        /// Zero means no pose has been remembered yet. Once RememberStabilizerSettingsForNext
        /// stores a matrix, every later load uses that matrix as its placement.
        /// </summary>
        private Matrix4 LastStabilizerMatrix = Matrix4.Zero;

        public Reconstruction Reconstruction;
        public Nesting Nesting;

        private bool _elementSelected = false;

        public StabilizerLibraryControl()
        {
            // Both lists are filled before InitializeComponent loads the XAML. Both read LibDir,
            // which throws if the directory setting is empty or the folder does not exist, so
            // construction fails in that case.
            InitLibraryItems();
            InitFilterGroups();
            InitializeComponent();
            VisualTreeConfigurator.Walk(this);
            // Viewer and the whole secondary scene come from this resource, so the properties and
            // methods that use Viewer depend on this lookup having succeeded.
            secondaryView = this.FindResource("secondaryView") as SecondarySceneViewControl;
        }

        private void InitLibraryItems()
        {
            var libDir = LibDir;
            string[] files = Directory.GetFiles(libDir, "*.png", SearchOption.AllDirectories);
            foreach (var f in files)
            {
                _libraryItems.Add(new LibraryItem(libDir, f, this.Title));
            }
        }

        private void InitFilterGroups()
        {
            var libDir = LibDir;
            _filterGroups.Add(_allGroups);
            string[] directories = Directory.GetDirectories(libDir, "*", SearchOption.TopDirectoryOnly);
            foreach (var dir in directories)
            {
                // The library path is removed and leading separators are trimmed to leave the
                // folder name. For example, "<lib>\Molars" becomes "Molars".
                _filterGroups.Add(dir.Replace(libDir, "").TrimStart('\\').TrimStart('/'));
            }
        }

        public string Title { get => _title; set => _title = value; }

        public List<LibraryItem> LibraryItems
        {
            get
            {
                List<LibraryItem> filteredItems = new List<LibraryItem>();

                // With no group selected the list is empty. Choosing "All" returns the internal
                // list itself rather than a copy.
                var item = cbFilterGroups.SelectedItem as string;
                if (item == null)
                { return filteredItems; }
                if (item == _allGroups)
                {
                    return _libraryItems;
                }

                var libDir = LibDir;
                foreach (var i in _libraryItems)
                {
                    // This is a substring test on the full file path, so files in nested
                    // subfolders of the chosen group are included as well.
                    if (i.StabilizerFileName.Contains(Path.Combine(libDir, item)))
                    {
                        filteredItems.Add(i);
                    }
                }
                return filteredItems;
            }
        }

        public List<string> FilterGroups { get => _filterGroups; }

        /// <summary>
        /// Clean up the secondary view before closing or disposing of this control
        /// </summary>
        public void Dispose()
        {
            if (secondaryView != null)
                secondaryView.Dispose();
            // RegisterEvents(false) only detaches the key handlers, and it does so only while a
            // parent window and the viewer can still be reached.
            RegisterEvents(false);
        }

        public Viewer Viewer { get => secondaryView.SceneSecondary; }

        public string LibDir
        {
            get
            {
                string stabilizerLibDir = ApplicationSettings.NestingStabilizerLibraryDir;
                if (string.IsNullOrEmpty(stabilizerLibDir))
                {
                    throw new Exception(ConfigBase.Translation["Nesting.StabilizerLibraryControl.InvalidNestingStabilizerLibraryDir"]); // msg parameter
                }
                if (!Path.IsPathRooted(stabilizerLibDir))
                {
                    stabilizerLibDir = Path.Combine(ApplicationSettings.LibDir, stabilizerLibDir);
                }
                if (!Directory.Exists(stabilizerLibDir))
                {
                    throw new Exception(ConfigBase.Translation["Nesting.StabilizerLibraryControl.DirectoryNotFound"] + stabilizerLibDir); // msg parameter
                }
                return stabilizerLibDir;
            }
        }

        /// <summary>
        /// The machine's view rotation is offset by a global image rotation setting; for example, a
        /// machine angle of 90 with a setting of 180 yields 270.
        /// </summary>
        public double CurrentViewRotationAngle { get => _CurrentViewRotationAngle + ApplicationSettings.NestingStabilizerLibraryImageRotation; }

        public StabilizerLibraryControl(Reconstruction recForStabilizer, Nesting Nesting, bool toggleBuccalSide, Vec3 StabilizerNextDirectionIfKnown, Vec3 StabilizerPedestalDirIfKnown, Vec3 StabilizerPedestalCenterIfKnown)
            : this()
        {
            this.Reconstruction = recForStabilizer;
            this.Nesting = Nesting;

            // The secondary view shares the reconstruction's scene and copies the primary view's
            // camera a few lines below, so it opens at the same viewpoint.
            secondaryView.InitializeSceneViewControl(recForStabilizer.Scene, null, useExternalAllocation: true);

            if (Nesting.MaterialBlock != null)
            {
                // The blank is optional. When it is absent, no blank is drawn and the Z gap
                // adjustment in LoadStabilizerFile is skipped.
                BlankInSecondaryView = secondaryView.AddObject(Nesting.MaterialBlock);
            }
            ReconstructionInSecondaryView = secondaryView.AddObject(recForStabilizer);
            ReconstructionInSecondaryView.ZoomToObject();
            this.secondaryView.SceneSecondary.ViewDefinition = this.secondaryView.ScenePrimary.ViewDefinition; // fetch current camera
            if (BlankInSecondaryView != null)
            {
                BlankInSecondaryView.SetRenderEffectFrom(Nesting.MaterialBlock);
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

            // If any passed direction is NaN, infinite or zero, or the centre is NaN or infinite,
            // all three values are computed instead from a temporary dynamic stabilizer.
            if (StabilizerNextDirectionIfKnown.isNaN_Or_Infinity || StabilizerNextDirectionIfKnown.isZeroVector ||
                StabilizerPedestalDirIfKnown.isNaN_Or_Infinity || StabilizerPedestalDirIfKnown.isZeroVector ||
                StabilizerPedestalCenterIfKnown.isNaN_Or_Infinity)
            {
                using (new HourGlassHolder())
                    try
                    {
                        // The stabilizer is built only to read its three calculation values and is
                        // disposed straight away, so nothing is added to the nesting here.
                        using (var dynamicStabilizer = new Stabilizer(recForStabilizer, recForStabilizer.Nesting, toggleBuccalSide, StabilizerNextDirectionIfKnown))
                        {
                            this.stabilizerAxisX = dynamicStabilizer.StabilizerDirectionUsedForCalculation;
                            this.stabilizerAxisY = dynamicStabilizer.StabilizerDirectionUsedForCalculationPedestalDir;
                            this.stabilizerPedestalPoint = dynamicStabilizer.StabilizerDirectionUsedForCalculationPedestalCenter;
                        }
                    }
                    catch (Stabilizer.DidNotFindUsableSupportsException) { /* empty */ }
                    catch (Exception ex)
                    {
                        ErrorReporting.HandleException(new Exception("Error creating dynamic template stabilizer before loading from library", ex));
                    }
            }
            else
            {
                // use provided data
                this.stabilizerAxisX = StabilizerNextDirectionIfKnown;
                this.stabilizerAxisY = StabilizerPedestalDirIfKnown;
                this.stabilizerPedestalPoint = StabilizerPedestalCenterIfKnown;
            }
        }

        private void LoadStabilizerFile(string filename)
        {
            // The pose of the mesh being replaced is stored first, so the next library item
            // appears where the user left the previous one.
            if (this.NewStabilizer != null && this.NewStabilizer.TriangleCount > 0)
            {
                // remember the position from previous stabilizer
                RememberStabilizerSettingsForNext();

                NewStabilizer.Dispose();
                NewStabilizer = null;
            }

            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    NewStabilizer = new ViewerObject(this.Viewer, filename);
                    // An empty mesh throws into the catch below, which disposes the object and
                    // shows the loading error.
                    if (NewStabilizer.TriangleCount == 0) { throw new Exception(ConfigBase.Translation["Nesting.StabilizerLibraryControl.ErrorNoTrianglesInMesh"]); }
                    // These mesh data entries tag the object as coming from the library: an
                    // identity library matrix, Z, Y and X as AxisO, AxisB and AxisM, flags 0, and
                    // the source file name. Stabilizer.SetMeshData_FromMesh carries these entries
                    // over on accept.
                    NewStabilizer.SetMeshData_Matrix4("SubObject_StabilizerFromLibraryMatrix", Matrix4.Identity);
                    NewStabilizer.SetMeshData_Direction("SubObject_AxisO", Vec3.AxisZ);
                    NewStabilizer.SetMeshData_Direction("SubObject_AxisB", Vec3.AxisY);
                    NewStabilizer.SetMeshData_Direction("SubObject_AxisM", Vec3.AxisX);
                    // The bottom centre is the object location projected onto the side of its
                    // bounding box that faces -Y.
                    NewStabilizer.SetMeshData_Point("SubObject_CenterOfBottom", NewStabilizer.GetBoundingBoxO_XY(Vec3.AxisZ, Vec3.AxisX).GetPlane(-Vec3.AxisY).projectPoint(NewStabilizer.Location));
                    NewStabilizer.SetMeshData_Int("SubObject_StabilizerFlags", 0);
                    NewStabilizer.SetMeshData_Int("SubObject_StabilizerLoadedFromLibrary", 1);
                    NewStabilizer.SetMeshData_String("SubObject_StabilizerLoadedFromLibraryFileName", filename);
                    NewStabilizer.SetSurfaceLabelToMesh(SurfaceType.Dynamic);

                    if (stabilizerPedestalPoint.isNaN_Or_Infinity)
                    {
                        stabilizerPedestalPoint = ReconstructionInSecondaryView.Location;
                    }
                    if (stabilizerAxisY.isNaN_Or_Infinity || stabilizerAxisY.isZeroVector)
                    {
                        stabilizerAxisY = Vec3.AxisY;
                    }

                    // The matrix rotates the library's Y axis onto stabilizerAxisY and then moves
                    // the bottom centre onto the pedestal point. It is composed onto whatever
                    // transform the loaded object already has.
                    NewStabilizer.MatrixToWorld *= Matrix4.Rotation(Vec3.AxisY, stabilizerAxisY) * Matrix4.Translation(stabilizerPedestalPoint - NewStabilizer.GetMeshData_Point("SubObject_CenterOfBottom").Value);
                    // A remembered pose replaces the placement just computed instead of being
                    // combined with it.
                    if (!this.LastStabilizerMatrix.isNaN_Or_Infinity && !this.LastStabilizerMatrix.isZero)
                    {
                        this.NewStabilizer.MatrixToWorld = this.LastStabilizerMatrix;
                    }
                    NewStabilizer.ApplyTransformationToMesh();

                    if (Nesting.MaterialBlock != null)
                    {
                        var gap = Nesting.GetNestingParameterOrDefault(NestingParam.MinimumToothDistance);
                        // A NaN gap leaves the height unchanged.
                        if (!double.IsNaN(gap))
                        {
                            // The mesh is shifted along Z so its top ends the minimum tooth
                            // distance below the blank's top. For example, with a blank top of 10,
                            // a stabilizer top of 12 and a gap of 0.5, the shift is -2.5 and the
                            // new top is 9.5.
                            NewStabilizer.MatrixToWorld *= Matrix4.Translation(Vec3.AxisZ * (Nesting.MaterialBlock.BoundingBox.Max.z - NewStabilizer.BoundingBox.Max.z - gap));
                            NewStabilizer.ApplyTransformationToMesh();
                        }
                    }

                    NewStabilizer.ZoomOutUntilCompletelyVisible();
                    NewStabilizer.FlatShadingOnly = true;
                    NewStabilizer.FlatShadingOnlyParameter = ViewerObject.FlatShadingParameter.FlatShading;
                    SetFreeformSettingsMoveAndRotate();
                }
                catch (Exception)
                {
                    if (NewStabilizer != null)
                    {
                        NewStabilizer.Dispose();
                        NewStabilizer = null;
                    }
                    // The exception is not rethrown, so a failed load leaves no stabilizer shown
                    // and only the message tells the user.
                    SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("Nesting.ErrorLoadingStabilizer", filename));
                }
            }
        }

        private void RememberStabilizerSettingsForNext()
        {
            if (this.NewStabilizer != null && this.NewStabilizer.TriangleCount > 0)
            {
                // The library matrix stored at load, which is the identity, is multiplied by the
                // current world matrix. If that entry is missing, the product is zero, and the
                // check in LoadStabilizerFile then ignores it.
                this.LastStabilizerMatrix = (NewStabilizer.GetMeshData_Matrix4("SubObject_StabilizerFromLibraryMatrix") ?? Matrix4.Zero) * NewStabilizer.MatrixToWorld;
                this.stabilizerAxisX = NewStabilizer.GetMeshData_Direction("SubObject_AxisM").Value;
                this.stabilizerAxisY = NewStabilizer.GetMeshData_Direction("SubObject_AxisB").Value;
                this.stabilizerPedestalPoint = NewStabilizer.GetMeshData_Point("SubObject_CenterOfBottom").Value;
            }
        }

        /// <summary>
        /// Mouse freeforming is set up so the left button rotates about a fixed Z axis through the
        /// object location and also translates the object. The method does nothing when there is no
        /// viewer or no loaded stabilizer.
        /// </summary>
        private void SetFreeformSettingsMoveAndRotate()
        {
            if (this.Viewer == null || this.Viewer.IsDisposed || NewStabilizer == null) { return; }
            FreeformSettings fs = FreeformSettings.GetDefaultSettings(); // might also use Viewer.FreeformSettings to store user's settings, but load if first time
            fs.type = FreeformType.RotateTranslate;
            fs.Direction = new Vec3(0, 0, 1);
            fs.DirectionType = DentalBaseDotNet.FreeformDirectionType.FixedAxis;
            fs.CenterPointType = DentalBaseDotNet.FreeformCenterPointType.ObjectLocation;
            Viewer.FreeformSettings = fs;

            Viewer.FreeformButtons = ViewerMouseButtons.Left;
            NewStabilizer.IsMouseCollider = MouseColliderState.CollideAlways; // freeforming target
            this.NewStabilizer.FreeformingAllowed = true;
        }

        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {
            // The window is looked up before any work so that it can be closed whether or not a
            // stabilizer was loaded. With nothing loaded, accepting just closes the window.
            Window parentWindow = Window.GetWindow(this);
            if (this.NewStabilizer != null)
            {
                NewStabilizer.ApplyTransformationToMesh();

                // A new nesting stabilizer takes both the mesh and its mesh data from the preview
                // object, keeps the source file name and is attached to the reconstruction. The
                // preview object itself is not handed over.
                var savedStab = new Stabilizer(this.Nesting);
                savedStab.SetMeshFrom(NewStabilizer);
                savedStab.SetMeshData_FromMesh(NewStabilizer);
                savedStab.InitializeDefaults();
                savedStab.FileName = NewStabilizer.FileName;

                this.Nesting.AddStabilizer(savedStab, this.Reconstruction);
            }
            // close the winow in the end
            if (parentWindow != null)
            {
                parentWindow.Close();
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (NewStabilizer != null && NewStabilizer.TriangleCount > 0)
            {
                // remember the position from previous stabilizer
                RememberStabilizerSettingsForNext();
            }
            // A cleared selection stores the current pose and then disposes the shown mesh, so a
            // later selection still loads at that pose.
            if (cb == null || cb.SelectedItem == null)
            {
                if (NewStabilizer != null)
                {
                    RememberStabilizerSettingsForNext();
                    NewStabilizer.Dispose();
                    NewStabilizer = null;
                }
                return;
            }
            LoadStabilizerFile((cb.SelectedItem as LibraryItem).StabilizerFileName);
            // From the first load on, ctl_SizeChanged fixes the control width.
            _elementSelected = true;
        }

        private void FilterGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;

            if (cb == null || cb.SelectedItem == null)
            {
                return;
            }

            // The change notification makes bindings read the filtered LibraryItems getter again.
            // Selecting the first entry afterwards replaces whatever stabilizer was shown.
            RaisePropertyChanged("LibraryItems");
            ComboBox_Loaded(cbLibraryItems, null);
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb == null) { return; }
            // An empty list leaves the selection as it is, so the mesh shown last stays in the
            // view.
            if (cb.HasItems)
            {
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
            RaisePropertyChanged("CurrentViewRotationAngle");
        }

        private void RegisterEvents(bool register)
        {
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null && this.Viewer != null)
            {
                // Handlers are always detached first, so calling this method again never
                // subscribes them twice, and passing false only detaches them.
                parentWindow.KeyDown -= w_KeyDown;
                Viewer.OnViewerKeyDown -= Viewer_OnViewerKeyDown;

                if (register)
                {
                    // bugfix: the keypress will never reach the window
                    parentWindow.KeyDown += w_KeyDown;
                    // Keys pressed while the 3D viewer has focus arrive as Windows Forms events,
                    // so both the viewer and the WPF window get handlers that behave the same way.
                    Viewer.OnViewerKeyDown += Viewer_OnViewerKeyDown;
                }
            }
        }

        private void Viewer_OnViewerKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e == null || e.Handled) { return; }
            if (e.KeyCode == System.Windows.Forms.Keys.Enter)
            {
                // Enter calls the accept handler with null arguments, which adds the stabilizer
                // and also closes the window.
                buttonAccept_Click(null, null);
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                Window parentWindow = Window.GetWindow(this);
                if (parentWindow != null)
                {
                    parentWindow.Close();
                }
                return;
            }
        }

        private void w_KeyDown(object sender, KeyEventArgs e)
        {
            if (e == null || e.Handled) { return; }

            if (e.Key == Key.Enter)
            {
                // This is the same handling as Viewer_OnViewerKeyDown, for WPF key events on the
                // parent window.
                buttonAccept_Click(null, null);
            }
            else if (e.Key == Key.Escape)
            {
                Window parentWindow = Window.GetWindow(this);
                if (parentWindow != null)
                {
                    parentWindow.Close();
                }
                return;
            }
        }

        private void ctl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_elementSelected)
            {
                // Once an item has been chosen, Width is fixed to the current rendered width
                // instead of being left to automatic sizing.
                this.Width = ActualWidth;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
