/*
 * Hosts a secondary 3D viewer that shows either a scene loaded from a scene file or a copy of the
 * main scene's jaw, and lets the user pick parts from it to hand to the owner through the
 * OnPartsLoad callback. The owner supplies callbacks that do the actual loading and report which
 * secondary objects correspond to main-scene objects. A Registration3DTool can be opened between
 * this scene and the main scene. Its start, best-fit, undo and clear hooks route back here, and
 * the move matrix of the last finished operation is kept and multiplied into parts loaded later by
 * the load buttons. When the viewer host uses D3D, setup waits for a Loaded event. Dispose
 * releases the jaw lock, unhooks window and scene events, and disposes the scene and the viewer
 * host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using EnumerableExtensions;

namespace DentalProcessorControls
{
    public partial class SelectLoadedFilesFromSceneControl : UserControl, INotifyPropertyChanged, IDisposable, ISelfTest

    {
        /// <summary>
        /// Self-test token that carries a tooth part type and an add/remove-mesh test plan
        /// alongside the base token it is built from.
        /// </summary>
        public class SelfTestDataTokenSelectLoadedFilesFromScene : SelfTestDataToken
        {
            /// <summary>
            /// Copies the base token through the base constructor, then stores the two extra
            /// values; both stay settable afterwards.
            /// </summary>
            public SelfTestDataTokenSelectLoadedFilesFromScene(SelfTestDataToken selfTestDataToken, ToothPartType toothPartType, AddRemoveMeshProcessorControl.SelfTestDataTokenAddRemoveMesh.TestPlanEnum testPlan) : base(selfTestDataToken)
            {
                ToothPartType = toothPartType;
                TestPlan = testPlan;
            }

            public ToothPartType ToothPartType { get; set; }
            public AddRemoveMeshProcessorControl.SelfTestDataTokenAddRemoveMesh.TestPlanEnum TestPlan { get; set; }
        }


        /// <summary>
        /// Owner-supplied loader. It receives the objects to load, which selection produced them,
        /// two flags that differ per button, whether to ask if meshes are already in scene
        /// coordinates, and the part type chosen in the combo box. It returns the objects actually
        /// loaded, which the load buttons then move by the last registration matrix. If it is null,
        /// every caller skips loading.
        /// </summary>
        public Func<List<ViewerObject>, SelectLoadedFilesFromScenePartsSelected, bool, bool, bool, ToothPartType, Task<List<ViewerObject>>> OnPartsLoad;

        /// <summary>
        /// Called when an undo of the registration tool finishes: after the tool's restrictions and
        /// moving parts are reset, and before floating parts are handled again.
        /// </summary>
        public Func<bool> OnUndoPartsLoad;

        /// <summary>
        /// Receives the Registration3D parts currently in the main scene when the user confirms
        /// loading registered parts.
        /// </summary>
        public Func<List<ToothPart>, Task<bool>> OnRegistredPartsLoad;

        /// <summary>
        /// Returns a dictionary from secondary-scene objects (keys) to their main-scene
        /// counterparts (values), and is invoked anew at each use. The registration hooks that use
        /// it skip their work while it is null, and the floating-part filter then returns an empty
        /// list.
        /// </summary>
        public Func<Dictionary<ViewerObject, ViewerObject>> SecondaryToMainSceneMapping;


        /// <summary>
        /// Viewer host resource from the XAML. The Scene property reads and writes through it, so
        /// it must stay alive until the scene is released in Dispose.
        /// </summary>
        private ViewerHost viewerHost;

        /// <summary>
        /// Floating window that holds grdButtons once ShowButtonsWindow has moved them out of the
        /// dock panel; null until then.
        /// </summary>
        private DentalToolWindow buttonsWindow;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared across all instances: maps each scene opened from a scene file to the window
        /// hosting it. Entries are added in OnVisualParentChanged and removed in Dispose, and
        /// SceneFromSceneFileOpened and SceneFromSceneFileClosed are raised alongside.
        /// </summary>
        public static Dictionary<Scene, FrameworkElement> OpenedScenesFromSceneFile { get; } = new Dictionary<Scene, FrameworkElement>();
        public static event ScreenshotCapableSceneOpenedDelegate SceneFromSceneFileOpened;
        public static event ScreenshotCapableSceneClosedDelegate SceneFromSceneFileClosed;


        /// <summary>
        /// Set only by the scene-file constructor. Whether it is set decides if the scene is
        /// registered in OpenedScenesFromSceneFile and if Dispose discards the file's loaded data.
        /// </summary>
        private SceneFile _sceneFile;

        /// <summary>
        /// The open registration tool, or null. While it is set, dragging from the scene is
        /// suppressed and AskIfMeshInSceneCoordinateSystem is false.
        /// </summary>
        private Registration3DTool _rtool;

        /// <summary>
        /// Set only by the constructor that copies the main scene's jaw; it owns the secondary
        /// scene shown here.
        /// </summary>
        private SecondarySceneViewControl _secondaryView;

        private ProcessorContextMenuManager _menuManager;

        private bool _restrictFunctionality = false;
        private bool _hideRegistrationButton = false;

        /// <summary>
        /// Lock taken from the jaw in both public constructors and held for the control's lifetime;
        /// disposing it in Dispose gives up the lock.
        /// </summary>
        private IDisposable _toothSelectionDisabledLock;

        /// <summary>
        /// Only a direct Window parent counts. The secondary view gets that window as its WPF
        /// control, and a scene-file scene is registered in the shared dictionary. The ContainsKey
        /// check stops repeated reparenting from adding the scene twice.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            if (Parent is Window window)
            {
                if (_secondaryView != null)
                {
                    _secondaryView.WpfControl = window;
                }

                if (_sceneFile != null && !OpenedScenesFromSceneFile.ContainsKey(Scene))
                {
                    OpenedScenesFromSceneFile.Add(Scene, window);
                    SceneFromSceneFileOpened?.Invoke(Scene, window);
                }
            }
        }

        #region private

        /// <summary>
        /// Shared first step of both public constructors: builds the XAML tree, fetches the viewer
        /// host and attaches the host window handlers.
        /// </summary>
        private SelectLoadedFilesFromSceneControl()
        {
            InitializeComponent();

            viewerHost = FindResource("viewerHost") as ViewerHost;
            InitHostWindowEvents(true);
        }

        /// <summary>
        /// Detaches the four host window handlers and, when attachElseDettach is true, attaches
        /// them again, so repeated calls never stack duplicate subscriptions. The default false
        /// only detaches, which is how Window_Closing and Dispose use it. If overlayHost or its
        /// HostWindow is null, nothing happens either way.
        /// </summary>
        private void InitHostWindowEvents(bool attachElseDettach = false)
        {
            if (overlayHost?.HostWindow != null)
            {
                overlayHost.HostWindow.ContentRendered -= OverlayHostWindow_ContentRendered;
                overlayHost.HostWindow.LocationChanged -= OverlayHostWindow_SizeStateOrLocationChanged;
                overlayHost.HostWindow.IsVisibleChanged -= HostWindowOnIsVisibleChanged;
                overlayHost.HostWindow.SizeChanged -= OverlayHostWindow_SizeStateOrLocationChanged;

                if (attachElseDettach)
                {
                    overlayHost.HostWindow.ContentRendered += OverlayHostWindow_ContentRendered;
                    overlayHost.HostWindow.LocationChanged += OverlayHostWindow_SizeStateOrLocationChanged;
                    overlayHost.HostWindow.IsVisibleChanged += HostWindowOnIsVisibleChanged;
                    overlayHost.HostWindow.SizeChanged += OverlayHostWindow_SizeStateOrLocationChanged;
                }
            }
        }

        /// <summary>
        /// Runs on close. It unsubscribes itself, the deferred group-selector handler and the host
        /// window handlers, and leaves the rest of the cleanup to Dispose.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Window.GetWindow(this) != null)
            {
                Window.GetWindow(this).Closing -= Window_Closing;
            }

            if (overlayHost?.HostWindow != null)
            {
                overlayHost.HostWindow.Loaded -= HostWindow_Loaded;
            }
            InitHostWindowEvents();
        }
        #endregion


        /// <summary>
        /// Shows a scene loaded from a scene file; the scene and the jaw both come from the file.
        /// With D3D, setup waits for this control's Loaded event. Otherwise the scene is
        /// initialized and configured at once.
        /// </summary>
        public SelectLoadedFilesFromSceneControl(SceneFile sceneFile) : this()
        {
            _sceneFile = sceneFile;
            Scene = sceneFile._scene;
            Jaw = sceneFile._jaw;
            _toothSelectionDisabledLock = Jaw.ToothSelectionDisabledLock();


            if (viewerHost.IsUsingD3D)
            {
                Loaded += InitializeWPFViewer;
            }
            else
            {
                ConfigureSceneAndEvents(true);
                ConfigureGUI();
            }

            // The context menu manager is built with no processors; Dispose calls only its
            // touch-screen reset.
            _menuManager = new ProcessorContextMenuManager(Scene, Jaw, new List<IProcessor>(), null, null);
        }

        /// <summary>
        /// Shows a copy of the main scene's jaw in a new secondary scene, which takes its view axes
        /// from the given scene so both start from the same viewing direction. With D3D, setup
        /// waits for the scene container's Loaded event, not the control's.
        /// </summary>
        public SelectLoadedFilesFromSceneControl(Scene scene, Jaw jaw) : this()
        {
            _secondaryView = new SecondarySceneViewControl(scene);
            Scene = _secondaryView.SceneSecondary;
            Vec3[] axes = scene.GetViewAxes();
            Scene.SetViewAxes(axes[0], axes[1], axes[2]);

            // Must run after Scene is set, because it checks _secondaryView.SceneSecondary and
            // creates the copies inside it.
            InitializeSecondarySceneJaw(jaw);

            if (viewerHost.IsUsingD3D)
            {
                viewerHost.SceneContainer.Loaded += InitializeWPFViewer;
            }
            else
            {
                Initialize();
            }

            _menuManager = new ProcessorContextMenuManager(Scene, Jaw, new List<IProcessor>(), null, null);
        }

        /// <summary>
        /// Handles whichever Loaded event the constructor subscribed, and removes both
        /// subscriptions so it runs only once. It sets the WPF viewer's background to the
        /// configured default colour and initializes the viewer. It then configures the scene
        /// without calling Scene.Initialize.
        /// </summary>
        private void InitializeWPFViewer(object sender, RoutedEventArgs e)
        {
            Loaded -= InitializeWPFViewer;
            viewerHost.SceneContainer.Loaded -= InitializeWPFViewer;

            ((viewerHost.SceneContainer as WPFViewer)).Background = new SolidColorBrush(ApplicationSettings.GetViewerDefaultBackgroundColor().Item1);
            (viewerHost.SceneContainer as WPFViewer).Initialize();

            Initialize();
        }

        /// <summary>
        /// Used by the D3D path and the secondary-scene path. Only the non-D3D scene-file path
        /// passes true so the scene initializes itself.
        /// </summary>
        private void Initialize()
        {
            ConfigureSceneAndEvents(false);
            ConfigureGUI();
        }


        /// <summary>
        /// When the left button is held, starts a drag-and-drop of the object under the mouse,
        /// offered under the FileDrop format with copy or move effects. DoDragDrop blocks until the
        /// drop ends. Nothing is dragged while the registration tool is open, so clicks meant for
        /// the tool do not turn into drags.
        /// </summary>
        private void Scene_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (_rtool != null)
            {
                return;
            }

            if (argsMayBeNull.MouseEventArgs.Button == System.Windows.Forms.MouseButtons.Left)
            {
                DataObject data = new DataObject();
                data.SetData(DataFormats.FileDrop, argsMayBeNull.ViewerObject);
                DragDrop.DoDragDrop(Application.Current.MainWindow, data, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        public Jaw Jaw { get; set; }
        /// <summary>
        /// True only while no registration tool is open and the kept matrix is still identity; it
        /// is passed to every OnPartsLoad call.
        /// </summary>
        private bool AskIfMeshInSceneCoordinateSystem => _rtool == null && LastRegistrationMatrix.isIdentity;
        /// <summary>
        /// Move matrix of the last finished start or best-fit registration. It starts as identity,
        /// is reset by resetRegistrationMatrix_Click, and is multiplied into the root objects
        /// returned by the load buttons.
        /// </summary>
        private Matrix4 LastRegistrationMatrix = Matrix4.Identity;

        /// <summary>
        /// The scene lives in the viewer host, and setting it switches the host to the new scene.
        /// Dispose sets it to null before the host itself is disposed.
        /// </summary>
        private Scene Scene
        {
            get => viewerHost.Scene as Scene;
            set => viewerHost.ChangeScene(value, checkForNullViewer: false);
        }

        /// <summary>
        /// Reads the application's main window as a DentalCADWindow; registration steps work
        /// between this scene and the one shown here.
        /// </summary>
        private Scene MainScene => (Application.Current.MainWindow as DentalCADWindow).CurrentScene;


        /// <summary>
        /// Read only in UserControl_Loaded, so it must be set before the control loads to affect
        /// the register button.
        /// </summary>
        public bool HideRegistrationButton
        {
            get => _hideRegistrationButton;
            set => _hideRegistrationButton = value;
        }


        /// <summary>
        /// Read only in UserControl_Loaded. It hides both the register button and the load
        /// drop-down, so it must be set before the control loads.
        /// </summary>
        public bool RestrictFunctionality
        {
            get => _restrictFunctionality;
            set => _restrictFunctionality = value;
        }


        /// <summary>
        /// Selects a title-bar-less DentalToolWindowBase for the group selector and an
        /// IDentalWindow lookup in ShowButtonsWindow, in place of the DentalCADWindow ones.
        /// </summary>
        public bool IsSolverenViewer3DMode { get; set; }

        private List<ToothPartType> _possiblePartTypes;

        /// <summary>
        /// The setter removes TwoDImageAligned from the given list, in place, when the jaw has no
        /// parts of that type; with no jaw, nothing is removed. It raises change notifications for
        /// this property and for the default selection so bindings reread both together.
        /// </summary>
        public List<ToothPartType> PossiblePartTypes
        {
            get => _possiblePartTypes;
            set
            {
                _possiblePartTypes = value;

                if (Jaw?.AllPartsOfType(ToothPartType.TwoDImageAligned).IsNullOrEmpty() ?? false)
                {
                    _possiblePartTypes?.Remove(ToothPartType.TwoDImageAligned);
                }
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(PossiblePartTypesDefaultSelection));
            }
        }


        private ToothPartType _possiblePartTypesDefaultSelection;

        public ToothPartType PossiblePartTypesDefaultSelection
        {
            get => _possiblePartTypesDefaultSelection;
            set
            {
                _possiblePartTypesDefaultSelection = value;
                RaisePropertyChanged();
            }
        }




        /// <summary>
        /// If there is an overlay host window, the group selector waits until that window has
        /// loaded. Otherwise it is created at once, owned by the window that contains this control.
        /// </summary>
        private void ShowGroupSelector()
        {
            if (overlayHost?.HostWindow != null)
            {
                overlayHost.HostWindow.Loaded += HostWindow_Loaded;
            }
            else
            {
                SetupGroupSelector(Window.GetWindow(this));
            }
        }


        private void HostWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SetupGroupSelector(overlayHost.HostWindow);
        }


        /// <summary>
        /// Does nothing unless both the scene and the jaw are set. The tool window is shown first
        /// and only then made dockable and anchored to the owner's top left with offsets of 10, its
        /// anchor taken from where it actually appeared. InitializeDynamicHeight runs last, when
        /// the window is already on screen.
        /// </summary>
        private void SetupGroupSelector(Window owner)
        {
            if (this.Scene == null || this.Jaw == null)
            {
                return;

            }

            GroupSelector groupSelector = new GroupSelector(this.Scene, this.Jaw);
            DentalToolWindowBase window = IsSolverenViewer3DMode ?
                new DentalToolWindowBase(owner, groupSelector, "") { ShowTitleBar = false } : new DentalToolWindow(owner, Scene, groupSelector, "");

            if (window != null)
            {
                window.BorderThickness = new Thickness(0, 0, 0, 0);

                window.XOffset = 10;
                window.YOffset = 10;

                window.AllowsTransparency = true;

                window.Show();
                window.DockingAllowed = true;
                window.AnchorPositon = AnchorPositon.LeftTop;
                window.UpdateAnchorFromWindowPosition();

                groupSelector.InitializeDynamicHeight(owner);
            }
        }

        /// <summary>
        /// Loads every visible jaw part that has triangles. If the combo box shows
        /// TwoDImageAligned, the list is replaced by the visible parts of that type, with no
        /// triangle check. When virtual jaw imprints are allowed, visible range images and tagged
        /// imprint copies from the scene are appended. The returned objects are then moved by the
        /// last registration matrix.
        /// </summary>
        private async void btnLoadAllVisible_Click(object sender, RoutedEventArgs e)
        {
            if (OnPartsLoad != null && Jaw != null && Scene != null)
            {
                using (AsyncAwaitHelper h = new AsyncAwaitHelper(this.Dispatcher)) // show hour glass
                {
                    h.ShowHourGlass(Window.GetWindow(this), true, "@" + ConfigBase.Translation["PleaseWaitInfoLoading"]);
                    var partsToLoad = Jaw.AllParts.Where(p => p.Visible && p.TriangleCount != 0).Cast<ViewerObject>().ToList();
                    // SelectionBoxItem is an object, so it is compared by its string form. The
                    // later cast to ToothPartType relies on the combo box holding ToothPartType
                    // values.
                    if (cbToothPartType2Load.SelectionBoxItem?.ToString() == ToothPartType.TwoDImageAligned.ToString())
                    {
                        partsToLoad = Jaw.AllParts.Where(p => p.Visible && p.PartType == ToothPartType.TwoDImageAligned).Cast<ViewerObject>().ToList();
                    }

                    if (ApplicationSettings.AddRemoveMeshScenesRegistrationAllowVirtualJawImprint)
                    {
                        partsToLoad.AddRange(Scene.ViewerObjects.Where(v => v.Visible && (v is RangeImageObject || v.GetMeshData_String("SecondaryVirtualJawImprint") != null)).ToList());
                    }

                    var loadedParts = await OnPartsLoad.Invoke(partsToLoad, SelectLoadedFilesFromScenePartsSelected.Visible, true, false, AskIfMeshInSceneCoordinateSystem, (ToothPartType)(cbToothPartType2Load.SelectionBoxItem));
                    TransformAccordingLastRegistrationMatrixAndApplyTransformation(loadedParts);
                }
            }
        }

        /// <summary>
        /// Same as the visible-only load, but visibility is ignored and the selection is reported
        /// as All.
        /// </summary>
        private async void btnLoadAll_Click(object sender, RoutedEventArgs e)
        {
            if (OnPartsLoad != null && Jaw != null && Scene != null)
            {
                using (AsyncAwaitHelper h = new AsyncAwaitHelper(this.Dispatcher)) // show hour glass
                {
                    h.ShowHourGlass(Window.GetWindow(this), true, "@" + ConfigBase.Translation["PleaseWaitInfoLoading"]);
                    var partsToLoad = Jaw.AllParts.Where(p => p.TriangleCount != 0).Cast<ViewerObject>().ToList();
                    if (cbToothPartType2Load.SelectionBoxItem?.ToString() == ToothPartType.TwoDImageAligned.ToString())
                    {
                        partsToLoad = Jaw.AllParts.Where(p => p.PartType == ToothPartType.TwoDImageAligned).Cast<ViewerObject>().ToList();
                    }

                    if (ApplicationSettings.AddRemoveMeshScenesRegistrationAllowVirtualJawImprint)
                    {
                        partsToLoad.AddRange(Scene.ViewerObjects.Where(v => v is RangeImageObject || v.GetMeshData_String("SecondaryVirtualJawImprint") != null).ToList());
                    }

                    var loadedParts = await OnPartsLoad.Invoke(partsToLoad, SelectLoadedFilesFromScenePartsSelected.All, true, false, AskIfMeshInSceneCoordinateSystem, (ToothPartType)(cbToothPartType2Load.SelectionBoxItem));
                    TransformAccordingLastRegistrationMatrixAndApplyTransformation(loadedParts);
                }
            }
        }

        /// <summary>
        /// Puts the scene into single-object viewer mode, refreshes it and zooms to fit everything,
        /// then hooks the mouse-move and back-colour handlers. Scene.Initialize runs only when
        /// initialize is true.
        /// </summary>
        private void ConfigureSceneAndEvents(bool initialize)
        {
            if (Scene != null)
            {
                if (initialize)
                {
                    Scene.Initialize();
                }

                Scene.IsSingleObjectModeViewer = true;
                Scene.Refresh();
                Scene.ZoomToFullScene();

                // avoid duplicates
                Scene.OnMouseMoveOverObject -= Scene_OnMouseMoveOverObject;
                Scene.OnMouseMoveOverObject += Scene_OnMouseMoveOverObject;

                Scene.BackColorChanged -= SceneOnBackColorChanged;
                Scene.BackColorChanged += SceneOnBackColorChanged;
            }
        }

        /// <summary>
        /// Shows the drop-down entries for imported margins and anatomic parts only when the jaw
        /// holds parts of those types; either one makes the drop-down button visible.
        /// </summary>
        private void ConfigureGUI()
        {
            if (Jaw != null)
            {
                if (Jaw.AllParts.Any(p => DentalData.ToothPartTypeCollection.ImportedMarginsOfAllTypes.Contains(p.PartType)))
                {
                    LoadAllImportedMargin.Visibility = Visibility.Visible;
                    LoadAllImportedMargin.IsEnabled = true;
                    btnLoadAllDropDown.Visibility = Visibility.Visible;
                }

                if (Jaw.AllParts.Any(p => DentalData.ToothPartTypeCollection.AnatomicParts.Contains(p.PartType)))
                {
                    LoadAllAnatomicParts.IsEnabled = true;
                    LoadAllAnatomicPartsAsPreopModel.Visibility = Visibility.Visible;
                    LoadAllAnatomicPartsAsPreopModel.IsEnabled = true;
                    LoadAllAnatomicPartsAsGenericVisualizationObject.Visibility = Visibility.Visible;
                    LoadAllAnatomicPartsAsGenericVisualizationObject.IsEnabled = true;
                    btnLoadAllDropDown.Visibility = Visibility.Visible;
                }
            }

            // If the anatomic entry did not get enabled, the separator becomes invisible and
            // click-through and the drop-down button takes the fat button style. This also happens
            // when there is no jaw.
            if (!LoadAllAnatomicParts.IsEnabled)
            {
                SeparatorLine.Opacity = 0;
                SeparatorLine.IsHitTestVisible = false;
                btnLoadAllDropDown.Style = TryFindResource("MaterialDesignFatButton") as System.Windows.Style;
            }
        }

        /// <summary>
        /// Builds this control's own jaw from the main-scene jaw. Each tooth is recreated with the
        /// same number and reconstruction type. Each copied part keeps the original's mesh, data,
        /// render properties, world matrix and visibility.
        /// </summary>
        private void InitializeSecondarySceneJaw(Jaw mainSceneJaw)
        {
            if (mainSceneJaw == null || _secondaryView == null || _secondaryView.SceneSecondary == null)
            {
                return;
            }

            // The new jaw is tied to the calling thread's dispatcher and gets a project file path
            // under the temp folder, built from this control's type name.
            Jaw = new Jaw(System.Windows.Threading.Dispatcher.CurrentDispatcher)
            {
                ProjectFile = ApplicationSettings.TEMP + this.GetType()
            };

            _toothSelectionDisabledLock = Jaw.ToothSelectionDisabledLock();

            Dictionary<ToothPart, ToothPart> originalCopyDic = new Dictionary<ToothPart, ToothPart>();

            foreach (Tooth mainSceneTooth in mainSceneJaw.Teeth)
            {
                Tooth tooth = new Tooth(mainSceneTooth.ToothNumber)
                {
                    ReconstructionType = mainSceneTooth.ReconstructionType,
                };

                foreach (ToothPart mainScenePart in mainSceneTooth.Parts)
                {
                    // A part is copied if it is a mesh with triangles, or an imported margin with
                    // vertices. Any other part is left out, but its tooth is still added.
                    if ((mainScenePart.IsMeshObject && mainScenePart.TriangleCount != 0) ||
                        (ToothPartTypeCollection.ImportedMarginsOfAllTypes.Contains(mainScenePart.PartType) &&
                         (!ToothPartTypeCollection.ImportedMarginsOfAllTypes.Contains(mainScenePart.PartType) || mainScenePart.VertexCount != 0)))
                    {
                        ToothPart part = null;

                        // originalCopyDic makes a part that appears under several teeth resolve to
                        // a single copy, which is added to each of those teeth.
                        if (originalCopyDic.ContainsKey(mainScenePart))
                        {
                            part = originalCopyDic[mainScenePart];
                        }
                        else
                        {
                            part = new ToothPart(mainScenePart.PartType, _secondaryView.SceneSecondary);
                            part.CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(mainScenePart);
                            part.MatrixToWorld = mainScenePart.MatrixToWorld;
                            originalCopyDic[mainScenePart] = part;
                        }

                        if (part != null)
                        {
                            tooth.AddPart(part);
                            part.Visible = mainScenePart.Visible;
                        }
                    }
                }

                Jaw.AddTooth(tooth);
            }

            // Short names are updated only after all copies exist, and each one is also written to
            // the trace output.
            foreach (ToothPart part in originalCopyDic.Values)
            {
                part.UpdateShortName();
                System.Diagnostics.Trace.WriteLine(part.NameShort);
            }

            // Rebuilds the original parent-child links between the copies; the keys and values are
            // upcast to ViewerObject for the recursive helper.
            CreateParentChildObjectDepandencyIfNecessary(originalCopyDic.ToDictionary(k => k.Key as ViewerObject, k => k.Value as ViewerObject));

            // When virtual jaw imprints are allowed, each articulator result's dynamic imprint
            // that is added to a viewer is copied into the secondary scene. These copies are not
            // tooth parts. The SecondaryVirtualJawImprint mesh data tag is how the load buttons
            // and click restrictions find them later.
            if (ApplicationSettings.AddRemoveMeshScenesRegistrationAllowVirtualJawImprint && mainSceneJaw.ArticulatorResults != null && mainSceneJaw.ArticulatorResults.Count > 0)
            {
                foreach (RangeImageObject virtualObj in mainSceneJaw.ArticulatorResults.Values.Where(p => p.DynamicImprintRangeImage != null && p.DynamicImprintRangeImage.IsAddedToViewer).Select(v => v.DynamicImprintRangeImage).ToList())
                {
                    ViewerObject viewerObjToCopy = new ViewerObject(_secondaryView.SceneSecondary);
                    viewerObjToCopy.CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(virtualObj);
                    viewerObjToCopy.MatrixToWorld = virtualObj.MatrixToWorld;
                    viewerObjToCopy.VisibilityGroupName = virtualObj.VisibilityGroupName;
                    viewerObjToCopy.SetMeshData_String("SecondaryVirtualJawImprint", "SecondaryVirtualJawImprint");

                    // The copy is marked as added to the viewer and takes the original's
                    // visibility, but it is not put in the jaw or in the dictionary.
                    viewerObjToCopy.IsAddedToViewer = true;
                    viewerObjToCopy.Visible = virtualObj.Visible;
                }
            }
        }

        /// <summary>
        /// Starts the link rebuild at every copied original that has children; the recursive
        /// overload walks the rest of each tree.
        /// </summary>
        private void CreateParentChildObjectDepandencyIfNecessary(Dictionary<ViewerObject, ViewerObject> originalCopyDic)
        {
            if (originalCopyDic == null)
            {
                return;
            }

            foreach (ViewerObject original in originalCopyDic.Keys)
            {
                if (original.ChildObjects.Count > 0)
                {
                    CreateParentChildObjectDepandencyIfNecessary(original, originalCopyDic);
                }
            }
        }

        /// <summary>
        /// Links a child copy under its parent copy only when both originals were copied, and keeps
        /// descending even when they were not. Example: A (not copied) has child B (copied), which
        /// has child C (copied). The A–B link is skipped, and the recursion into B links C's copy
        /// under B's copy.
        /// </summary>
        private void CreateParentChildObjectDepandencyIfNecessary(ViewerObject parent, Dictionary<ViewerObject, ViewerObject> originalCopyDic)
        {
            if (parent == null || originalCopyDic == null)
            {
                return;
            }

            foreach (ViewerObject child in parent.ChildObjects)
            {
                if ((originalCopyDic.Keys.Contains(parent) && originalCopyDic.Keys.Contains(child)))
                {
                    originalCopyDic[parent].ChildObjectAdd(originalCopyDic[child], false);
                }

                if (child.ChildObjects.Count > 0)
                {
                    CreateParentChildObjectDepandencyIfNecessary(child, originalCopyDic);
                }
            }
        }

        /// <summary>
        /// Multiplies the world matrix of each returned object that has no parent by
        /// LastRegistrationMatrix, then bakes the result into the mesh; tooth parts use the
        /// jaw-matrix variant. With the identity matrix the world matrix stays the same, but the
        /// transformation is still applied. A null list does nothing.
        /// </summary>
        private void TransformAccordingLastRegistrationMatrixAndApplyTransformation(List<ViewerObject> loadedParts)
        {
            if (loadedParts == null)
            {
                return;
            }

            loadedParts.Where(p => p.ChildObjectParent == null).ToList().ForEach(v =>
            {
                v.MatrixToWorld *= LastRegistrationMatrix;

                if (v is ToothPart)
                {
                    (v as ToothPart).ApplyTransformationToMeshUsingJawMatrix();
                }
                else
                {
                    v.ApplyTransformationToMesh();
                }
            });
        }

        /// <summary>
        /// Runs on each Loaded event. It hooks window closing with remove-then-add so the handler
        /// is never doubled, shows the group selector and applies the visual tree configurator. The
        /// context menu is walked separately because a WPF ContextMenu lives in its own popup tree,
        /// not under this control.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.Closing -= Window_Closing;
                window.Closing += Window_Closing;
            }

            ShowGroupSelector();

            DentalConfig.VisualTreeConfigurator.Walk(this);
            DentalConfig.VisualTreeConfigurator.Walk(btnLoadAllContextMenu);

            if (RestrictFunctionality || HideRegistrationButton)
            {
                registerScenes.Visibility = Visibility.Collapsed;
            }

            if (RestrictFunctionality)
            {
                btnLoadAllDropDown.Visibility = Visibility.Collapsed;
            }


        }

        /// <summary>
        /// Opens the load drop-down's context menu, placed against the load-all button.
        /// </summary>
        private void btnLoadAllDropDown_Click(object sender, RoutedEventArgs e)
        {
            btnLoadAllContextMenu.PlacementTarget = this.btnLoadAll;
            btnLoadAllContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Loads all anatomic parts, regardless of visibility or triangle count, reported as
        /// Anatomic with the two flags false and true.
        /// </summary>
        private async void LoadAllAnatomicParts_Click(object sender, RoutedEventArgs e)
        {
            if (OnPartsLoad != null && Jaw != null)
            {
                using (AsyncAwaitHelper h = new AsyncAwaitHelper(this.Dispatcher)) // show hour glass
                {
                    h.ShowHourGlass(Window.GetWindow(this), true, "@" + ConfigBase.Translation["PleaseWaitInfoLoading"]);
                    var loadedParts = await OnPartsLoad.Invoke(Jaw.AllParts.Where(p => DentalData.ToothPartTypeCollection.AnatomicParts.Contains(p.PartType)).Cast<ViewerObject>().ToList(), SelectLoadedFilesFromScenePartsSelected.Anatomic, false, true, AskIfMeshInSceneCoordinateSystem, (ToothPartType)(cbToothPartType2Load.SelectionBoxItem));
                    TransformAccordingLastRegistrationMatrixAndApplyTransformation(loadedParts);
                }
            }
        }

        /// <summary>
        /// Same part list as the anatomic load and the same flags, reported as AnatomicAsPreop.
        /// </summary>
        private async void LoadAllAnatomicPartsAsPreopModel_Click(object sender, RoutedEventArgs e)
        {
            if (OnPartsLoad != null && Jaw != null)
            {
                using (AsyncAwaitHelper h = new AsyncAwaitHelper(this.Dispatcher)) // show hour glass
                {
                    h.ShowHourGlass(Window.GetWindow(this), true, "@" + ConfigBase.Translation["PleaseWaitInfoLoading"]);
                    var loadedParts = await OnPartsLoad.Invoke(Jaw.AllParts.Where(p => DentalData.ToothPartTypeCollection.AnatomicParts.Contains(p.PartType)).Cast<ViewerObject>().ToList(), SelectLoadedFilesFromScenePartsSelected.AnatomicAsPreop, false, true, AskIfMeshInSceneCoordinateSystem, (ToothPartType)(cbToothPartType2Load.SelectionBoxItem));
                    TransformAccordingLastRegistrationMatrixAndApplyTransformation(loadedParts);
                }
            }
        }

        /// <summary>
        /// Same part list again, reported as AnatomicAsGenericVisualization with both flags false.
        /// </summary>
        private async void LoadAllAnatomicPartsAsGenericVisualizationObject_Click(object sender, RoutedEventArgs e)
        {
            if (OnPartsLoad != null && Jaw != null)
            {
                using (AsyncAwaitHelper h = new AsyncAwaitHelper(this.Dispatcher)) // show hour glass
                {
                    h.ShowHourGlass(Window.GetWindow(this), true, "@" + ConfigBase.Translation["PleaseWaitInfoLoading"]);
                    var loadedParts = await OnPartsLoad.Invoke(Jaw.AllParts.Where(p => DentalData.ToothPartTypeCollection.AnatomicParts.Contains(p.PartType)).Cast<ViewerObject>().ToList(), SelectLoadedFilesFromScenePartsSelected.AnatomicAsGenericVisualization, false, false, AskIfMeshInSceneCoordinateSystem, (ToothPartType)(cbToothPartType2Load.SelectionBoxItem));
                    TransformAccordingLastRegistrationMatrixAndApplyTransformation(loadedParts);
                }
            }
        }

        /// <summary>
        /// Loads all imported margin parts of every type, reported as ImportedMargin with both
        /// flags false.
        /// </summary>
        private async void LoadAllImportedMargin_Click(object sender, RoutedEventArgs e)
        {
            if (OnPartsLoad != null && Jaw != null)
            {
                using (AsyncAwaitHelper h = new AsyncAwaitHelper(this.Dispatcher)) // show hour glass
                {
                    h.ShowHourGlass(Window.GetWindow(this), true, "@" + ConfigBase.Translation["PleaseWaitInfoLoading"]);
                    var loadedParts = await OnPartsLoad.Invoke(Jaw.AllParts.Where(p => DentalData.ToothPartTypeCollection.ImportedMarginsOfAllTypes.Contains(p.PartType)).Cast<ViewerObject>().ToList(), SelectLoadedFilesFromScenePartsSelected.ImportedMargin, false, false, AskIfMeshInSceneCoordinateSystem, (ToothPartType)(cbToothPartType2Load.SelectionBoxItem));
                    TransformAccordingLastRegistrationMatrixAndApplyTransformation(loadedParts);
                }
            }
        }



        /// <summary>
        /// Opens the registration tool between the main scene and this scene; it needs both scenes.
        /// Clicks on the from side are limited to this scene's parts and on the to side to the main
        /// scene's parts. Additional floating parts come from this secondary scene. The tool's
        /// hooks are routed to the methods below. Showing loadRegistredParts hides the initial
        /// buttons through LoadRegistredParts_OnIsVisibleChanged.
        /// </summary>
        private void registerScenes_Click(object sender, RoutedEventArgs e)
        {
            if (Scene == null || MainScene == null)
            {
                return;
            }

            // only one tool can be open at the same time
            if ((Application.Current.MainWindow as DentalCADWindow).IsToolWindowOpen(typeof(Registration3DTool), true, int.MaxValue) != null)
            {
                return;
            }

            _rtool = new Registration3DTool(MainScene, Scene);
            _rtool.RestrictFromClicksToThisParts = RestrictFromClicksToThisParts(Scene);
            _rtool.RestrictToClicksToThisParts = RestrictToClicksToThisParts(MainScene);
            _rtool.UseSecondarySceneInseadOfMainScenrForAdditionalFloatingParts = true;
            _rtool.Registration3DAllowToMoveAllVisibleObjects = true;
            _rtool.DoNotAddRestrictFromClicksToThisPartsToMovedParts = true;
            _rtool.AllowStartButtonWithNoPointsForCenterPointRegistration = false;
            _rtool.FloatingPartsRemoveImportedMargin = true;

            _rtool.OnDisposeControlCommand = new DentalGUIHelper.RelayCommand(RegistrationToolIsDisposing);
            _rtool.OnDisposeBrushToolCommand = new DentalGUIHelper.RelayCommand(BrushToolIsDisposing);
            _rtool.OnCloseShowDistanceCommand = new DentalGUIHelper.RelayCommand(RemoveShowDistanceTexture);
            _rtool.OnStartClickFunc = OnStartClick;
            _rtool.OnBestFitFunc = OnBestFit;
            _rtool.OnUndoFunc = OnUndo;
            _rtool.OnClearFunc = OnClear;
            _rtool.OnFilterAdditionalFloatingPartsFunc = OnFilterAdditionalFloatingParts;

            _rtool.Margin = new Thickness(12, 8, 12, 8);
            DentalToolWindow window = new DentalToolWindow(Window.GetWindow(this), Scene, _rtool, ConfigBase.Translation["DentalProcessorControls.Registration3DTool.Title"], ownModalLock: true);
            window.DockingAllowed = false;
            window.Show();

            loadRegistredParts.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Runs when the registration tool is disposed. It hides the load button, which brings the
        /// initial buttons back, and removes every Registration3D part from the main scene.
        /// Clearing _rtool lets dragging and the coordinate-system question resume.
        /// </summary>
        private void RegistrationToolIsDisposing(object param)
        {
            loadRegistredParts.Visibility = Visibility.Collapsed;
            if (MainScene != null)
            {
                // ToList takes a snapshot first, because RemoveObject changes the collection being
                // enumerated.
                foreach (ViewerObject o in MainScene.ViewerObjects.Where(v => v is ToothPart && (v as ToothPart).PartType == ToothPartType.Registration3D).ToList())
                    MainScene.RemoveObject(o);
            }
            _rtool = null;
        }

        /// <summary>
        /// When the tool's brush closes, each secondary object whose main-scene counterpart was
        /// clicked as a moving part gets the tool's brush texture ID. Example: with the mapping
        /// S1→M1 and S2→M2, where only M2 was clicked, only S2 is updated.
        /// </summary>
        private void BrushToolIsDisposing(object param)
        {
            if (_rtool != null && SecondaryToMainSceneMapping != null)
            {
                List<ViewerObject> objsToUpdate = new List<ViewerObject>();

                foreach (KeyValuePair<ViewerObject, ViewerObject> pair in SecondaryToMainSceneMapping.Invoke())
                {
                    if (_rtool.MovingPartsThatWereClickedOn.Contains(pair.Value))
                    {
                        objsToUpdate.Add(pair.Key);
                    }
                }

                objsToUpdate.ForEach(v => { v.SetTexture(_rtool.Registration3DToolBrushTextureID, false, null); });
            }
        }

        /// <summary>
        /// Uses the same matching as BrushToolIsDisposing, but sets the tool's false-colour texture
        /// ID when the distance view closes.
        /// </summary>
        private void RemoveShowDistanceTexture(object param)
        {
            if (_rtool != null && SecondaryToMainSceneMapping != null)
            {
                List<ViewerObject> objsToUpdate = new List<ViewerObject>();

                foreach (KeyValuePair<ViewerObject, ViewerObject> pair in SecondaryToMainSceneMapping.Invoke())
                {
                    if (_rtool.MovingPartsThatWereClickedOn.Contains(pair.Value))
                    {
                        objsToUpdate.Add(pair.Key);
                    }
                }

                objsToUpdate.ForEach(v => { v.SetTexture(_rtool.FalseColorTextureID, false, null); });
            }
        }

        /// <summary>
        /// Lets the owner pass a merge mapping to the open tool so that its moving parts are reset.
        /// It is ignored when no tool is open or the dictionary is null.
        /// </summary>
        public void OnMergingMeshes(Dictionary<ViewerObject, ViewerObject> dic)
        {
            if (_rtool != null && dic != null)
            {
                _rtool.ResetMovingPartsOnRegistration(dic);
            }
        }

        /// <summary>
        /// Start hook of the registration tool. The load button stays disabled until the operation
        /// token is disposed, and at that point the tool's current move matrix is kept as
        /// LastRegistrationMatrix. If any of this scene's objects is registered as a moving part,
        /// the clicked moving parts plus the selected floating parts are loaded as
        /// RegistrationPartsAdded. The kept matrix is not applied to these parts. Always returns
        /// true.
        /// </summary>
        private async Task<bool> OnStartClick(Registration3DTool.LongTermOperationToken lt)
        {
            loadRegistredParts.IsEnabled = false;

            lt.OnDisposeCommand = new RelayCommand((o) =>
            {
                loadRegistredParts.IsEnabled = true;

                if (_rtool != null)
                {
                    LastRegistrationMatrix = _rtool.CurrentMoveMatrix;
                }
            });

            if (OnPartsLoad != null && _rtool != null && SecondaryToMainSceneMapping != null && Scene != null && _rtool.IsAnyMeshRegestredAsMovingPart(Scene.ViewerObjects))
            {
                using (AsyncAwaitHelper h = new AsyncAwaitHelper(this.Dispatcher)) // show hour glass
                {
                    h.ShowHourGlass(Window.GetWindow(this), true, "@" + ConfigBase.Translation["PleaseWaitInfoLoading"]);
                    var objs = _rtool.MovingPartsThatWereClickedOn;
                    var additionalFloatingParts = _rtool.GetSelectedAdditionalFloatingParts();
                    objs.AddRange(additionalFloatingParts);

                    // After loading, the tool is switched over to the main scene. Moving parts are
                    // reset from the mapping, clicks are limited to main-scene counterparts and
                    // floating parts are handled there. The floating parts selected before are
                    // reselected as their main-scene counterparts; any part with no mapping entry
                    // is dropped.
                    await OnPartsLoad.Invoke(objs, SelectLoadedFilesFromScenePartsSelected.RegistrationPartsAdded, false, false, AskIfMeshInSceneCoordinateSystem, (ToothPartType)(cbToothPartType2Load.SelectionBoxItem));
                    _rtool.ResetMovingPartsOnRegistration(SecondaryToMainSceneMapping());
                    _rtool.RestrictFromClicksToThisParts = SecondaryToMainSceneMapping().Values.ToList();
                    _rtool.Registration3DAllowToMoveAllVisibleObjects = true;
                    _rtool.UseSecondarySceneInseadOfMainScenrForAdditionalFloatingParts = false;
                    _rtool.HandleAdditionalFloatingParts();
                    var selection = additionalFloatingParts.Where(p => SecondaryToMainSceneMapping().Keys.Contains(p)).Select(p => SecondaryToMainSceneMapping()[p]).ToList();
                    _rtool.SelectAdditionalFloatingParts(selection);
                }
            }
            return true;
        }

        /// <summary>
        /// Best-fit hook, with the same steps as OnStartClick, including keeping the move matrix
        /// when the token is disposed.
        /// </summary>
        private async Task<bool> OnBestFit(Registration3DTool.LongTermOperationToken lt)
        {
            loadRegistredParts.IsEnabled = false;

            lt.OnDisposeCommand = new RelayCommand((o) =>
            {
                loadRegistredParts.IsEnabled = true;

                if (_rtool != null)
                {
                    LastRegistrationMatrix = _rtool.CurrentMoveMatrix;
                }
            });

            if (OnPartsLoad != null && _rtool != null && SecondaryToMainSceneMapping != null && Scene != null && _rtool.IsAnyMeshRegestredAsMovingPart(Scene.ViewerObjects))
            {
                using (AsyncAwaitHelper h = new AsyncAwaitHelper(this.Dispatcher)) // show hour glass
                {
                    h.ShowHourGlass(Window.GetWindow(this), true, "@" + ConfigBase.Translation["PleaseWaitInfoLoading"]);
                    var objs = _rtool.MovingPartsThatWereClickedOn;
                    var additionalFloatingParts = _rtool.GetSelectedAdditionalFloatingParts();
                    objs.AddRange(additionalFloatingParts);

                    await OnPartsLoad.Invoke(objs, SelectLoadedFilesFromScenePartsSelected.RegistrationPartsAdded, false, false, AskIfMeshInSceneCoordinateSystem, (ToothPartType)(cbToothPartType2Load.SelectionBoxItem));
                    _rtool.ResetMovingPartsOnRegistration(SecondaryToMainSceneMapping());
                    _rtool.RestrictFromClicksToThisParts = SecondaryToMainSceneMapping().Values.ToList();
                    _rtool.Registration3DAllowToMoveAllVisibleObjects = true;
                    _rtool.UseSecondarySceneInseadOfMainScenrForAdditionalFloatingParts = false;
                    _rtool.HandleAdditionalFloatingParts();
                    var selection = additionalFloatingParts.Where(p => SecondaryToMainSceneMapping().Keys.Contains(p)).Select(p => SecondaryToMainSceneMapping()[p]).ToList();
                    _rtool.SelectAdditionalFloatingParts(selection);
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps only the candidate floating parts that appear as main-scene counterparts in the
        /// mapping; with no mapping the result is empty.
        /// </summary>
        private List<ViewerObject> OnFilterAdditionalFloatingParts(List<ViewerObject> lst)
        {
            List<ViewerObject> l = new List<ViewerObject>();

            if (SecondaryToMainSceneMapping != null)
            {
                foreach (ViewerObject v in lst)
                {
                    if (SecondaryToMainSceneMapping().Values.Contains(v))
                    {
                        l.Add(v);
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Clear hook. It first removes the texture overlays of an open brush or distance view,
        /// then puts the tool back into its initial configuration from registerScenes_Click. If
        /// floating parts were selected, every secondary-scene key of the mapping is selected in
        /// their place. Always returns true.
        /// </summary>
        private bool OnClear(Registration3DTool.LongTermOperationToken lt)
        {
            if (_rtool != null && SecondaryToMainSceneMapping != null && Scene != null && MainScene != null)
            {
                if (_rtool.IsRegistration3DToolBrushOpened)
                {
                    BrushToolIsDisposing(null);
                }

                if (_rtool.IsShowDistanceActive)
                {
                    RemoveShowDistanceTexture(null);
                }

                _rtool.RestrictFromClicksToThisParts = RestrictFromClicksToThisParts(Scene);
                _rtool.RestrictToClicksToThisParts = RestrictToClicksToThisParts(MainScene);
                _rtool.UseSecondarySceneInseadOfMainScenrForAdditionalFloatingParts = true;
                _rtool.Registration3DAllowToMoveAllVisibleObjects = true;
                if (_rtool.GetSelectedAdditionalFloatingParts().Count > 0)
                {
                    _rtool.SelectAdditionalFloatingParts(SecondaryToMainSceneMapping().Keys.ToList());
                }

                _rtool.HandleAdditionalFloatingParts();
            }
            return true;
        }

        /// <summary>
        /// Undo hook, with all of its work deferred until the token is disposed. Then, if the
        /// callbacks and scenes are present, the tool returns to its initial configuration and its
        /// moving parts are reset from the mapping. The owner's undo runs before floating parts are
        /// handled again, and the load button is re-enabled in any case.
        /// </summary>
        private bool OnUndo(Registration3DTool.LongTermOperationToken lt)
        {
            loadRegistredParts.IsEnabled = false;

            lt.OnDisposeCommand = new RelayCommand((o) =>
            {
                if (OnUndoPartsLoad != null && _rtool != null && SecondaryToMainSceneMapping != null && Scene != null && MainScene != null)
                {
                    _rtool.RestrictFromClicksToThisParts = RestrictFromClicksToThisParts(Scene);
                    _rtool.RestrictToClicksToThisParts = RestrictToClicksToThisParts(MainScene);
                    _rtool.ResetMovingPartsOnUndo(SecondaryToMainSceneMapping());
                    _rtool.UseSecondarySceneInseadOfMainScenrForAdditionalFloatingParts = true;
                    _rtool.Registration3DAllowToMoveAllVisibleObjects = true;
                    if (_rtool.GetSelectedAdditionalFloatingParts().Count > 0)
                    {
                        _rtool.SelectAdditionalFloatingParts(SecondaryToMainSceneMapping().Keys.ToList());
                    }

                    OnUndoPartsLoad();
                    _rtool.HandleAdditionalFloatingParts();
                }
                loadRegistredParts.IsEnabled = true;
            });
            return true;
        }

        /// <summary>
        /// After the user confirms, clears all tool state and hands every Registration3D part of
        /// the main scene to OnRegistredPartsLoad. The tool's initial configuration is then
        /// restored. The backups of the handed-over parts are removed only while a tool is open.
        /// </summary>
        private async void loadRegistredParts_Click(object sender, RoutedEventArgs e)
        {
            if (OnRegistredPartsLoad != null && Scene != null && MainScene != null && SolverenMessageBox.Show(ConfigBase.Translation["Registration3DTool.Cleanup.Question"], ConfigBase.Translation["DentalProcessorControls.Registration3DTool.Title"], MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                using (AsyncAwaitHelper h = new AsyncAwaitHelper(this.Dispatcher)) // show hour glass
                {
                    h.ShowHourGlass(Window.GetWindow(this), true, "@" + ConfigBase.Translation["PleaseWaitInfoLoading"]);
                    if (_rtool != null)
                    {
                        _rtool.ClearAll();
                        _rtool.Clear(true);
                    }

                    List<ToothPart> allRegistredPartsToLoad = MainScene.ViewerObjects.Where(v => v is ToothPart && (v as ToothPart).PartType == ToothPartType.Registration3D).Cast<ToothPart>().ToList();
                    await OnRegistredPartsLoad.Invoke(allRegistredPartsToLoad);
                    if (_rtool != null)
                    {
                        _rtool.RestrictFromClicksToThisParts = RestrictFromClicksToThisParts(Scene);
                        _rtool.RestrictToClicksToThisParts = RestrictToClicksToThisParts(MainScene);
                        _rtool.Registration3DAllowToMoveAllVisibleObjects = true;
                        _rtool.UseSecondarySceneInseadOfMainScenrForAdditionalFloatingParts = true;

                        allRegistredPartsToLoad.ForEach(v => { v.Backup_RemoveAll(); });
                    }
                }
            }
        }

        /// <summary>
        /// Objects the registration tool accepts as from clicks. With TwoDImageAligned chosen in
        /// the combo box, only those tooth parts qualify. Otherwise every tooth part qualifies,
        /// plus range images and tagged imprint copies when virtual jaw imprints are allowed. A
        /// null scene gives an empty list.
        /// </summary>
        private List<ViewerObject> RestrictFromClicksToThisParts(Scene scene)
        {
            if (scene == null)
            {
                return new List<ViewerObject>();
            }

            if (ToothPartType.TwoDImageAligned.ToString() == (cbToothPartType2Load.SelectionBoxItem)?.ToString())
            {
                return scene.ViewerObjects.Where(v => v is ToothPart && (v as ToothPart).PartType == ToothPartType.TwoDImageAligned).ToList();
            }

            return scene.ViewerObjects.Where(v => v is ToothPart || (ApplicationSettings.AddRemoveMeshScenesRegistrationAllowVirtualJawImprint && (v is RangeImageObject || v.GetMeshData_String("SecondaryVirtualJawImprint") != null))).ToList();
        }

        /// <summary>
        /// Same as the general case of RestrictFromClicksToThisParts; the combo box selection is
        /// not consulted here.
        /// </summary>
        private List<ViewerObject> RestrictToClicksToThisParts(Scene scene)
        {
            if (scene == null)
            {
                return new List<ViewerObject>();
            }


            return scene.ViewerObjects.Where(v => v is ToothPart || (ApplicationSettings.AddRemoveMeshScenesRegistrationAllowVirtualJawImprint && (v is RangeImageObject || v.GetMeshData_String("SecondaryVirtualJawImprint") != null))).ToList();
        }

        /// <summary>
        /// Drops the kept registration, so later loads are not moved and
        /// AskIfMeshInSceneCoordinateSystem can become true again.
        /// </summary>
        private void resetRegistrationMatrix_Click(object sender, RoutedEventArgs e)
        {
            LastRegistrationMatrix = Matrix4.Identity;
        }

        /// <summary>
        /// Runs on each ContentRendered of the overlay host window, but only acts when a tool
        /// window hosting this control type is open. It then moves grdButtons out of dockPanel into
        /// their own transparent, dockable window anchored at the top right. The width binding
        /// keeps the buttons as wide as the dock panel they came from.
        /// </summary>
        private void ShowButtonsWindow()
        {
            DentalToolWindowBase window;
            if (IsSolverenViewer3DMode)
            {
                window = (Application.Current.MainWindow as IDentalWindow).IsToolWindowOpen(typeof(SelectLoadedFilesFromSceneControl), true, int.MaxValue) as DentalToolWindowBase;
            }
            else
            {
                window = ((Application.Current.MainWindow as DentalCADWindow).IsToolWindowOpen(typeof(SelectLoadedFilesFromSceneControl), true, int.MaxValue)) as DentalToolWindowBase;
            }

            if (window != null)
            {
                buttonsWindow = new DentalToolWindow(overlayHost.HostWindow, null, grdButtons, "");
                grdButtons.Visibility = Visibility.Visible;

                Binding binding = new Binding("ActualWidth")
                {
                    Source = dockPanel
                };
                grdButtons.SetBinding(Grid.WidthProperty, binding);
                dockPanel.Children.Remove(grdButtons);

                buttonsWindow.AllowsTransparency = true;
                buttonsWindow.Style = this.TryFindResource("SelectLoadedFilesFromSceneControlButtonsWindowStyle") as Style;
                buttonsWindow.Background = new SolidColorBrush(Colors.Transparent);

                buttonsWindow.DockingAllowed = true;
                buttonsWindow.AnchorPositon = AnchorPositon.RightTop;

                buttonsWindow.Show();
                buttonsWindow.UpdateAnchorFromWindowPosition();
            }
        }

        /// <summary>
        /// The initial buttons are hidden whenever the load-registered-parts button is visible, and
        /// shown again otherwise; Hidden keeps their layout space.
        /// </summary>
        private void LoadRegistredParts_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (loadRegistredParts.IsVisible)
            {
                InitialButtons.Visibility = Visibility.Hidden;
            }
            else
            {
                InitialButtons.Visibility = Visibility.Visible;
            }
        }

        private void ComboBoxHeaderText_OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateComboBoxTextForeground();
        }

        private void SceneOnBackColorChanged(object sender, EventArgs e)
        {
            UpdateComboBoxTextForeground();
        }

        /// <summary>
        /// Picks white or black combo box text from the perceived brightness of the scene
        /// background; an enabled gradient whose two ends differ uses its end colour. Brightness
        /// uses the Rec. 709 luma weights on 0–255 channels. Grey (100,100,100) gives 100, below
        /// 127, so the text is white. Pure green (0,255,0) gives about 182.4, so the text is black.
        /// </summary>
        private void UpdateComboBoxTextForeground()
        {
            System.Drawing.Color backcolor = this.Scene.BackColor;
            if (this.Scene.BackgroundGradient.ColorStart != this.Scene.BackgroundGradient.ColorEnd && Scene.BackgroundGradient.m_Enabled == true)
            {
                backcolor = this.Scene.BackgroundGradient.ColorEnd;
            }
            if (backcolor.R * 0.2126 + backcolor.G * 0.7152 + backcolor.B * 0.0722 < 127)
            {
                comboBoxText.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                comboBoxText.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        private void OverlayHostWindow_ContentRendered(object sender, EventArgs e)
        {
            ShowButtonsWindow();
        }

        /// <summary>
        /// Keeps the floating buttons window anchored as the host window moves or resizes. Nothing
        /// happens before ShowButtonsWindow has created that window.
        /// </summary>
        private void OverlayHostWindow_SizeStateOrLocationChanged(object sender, EventArgs e)
        {
            UpdateButtonsWindowPosition();

        }
        /// <summary>
        /// Re-anchors the floating buttons window when the host window's visibility changes; it
        /// does nothing before that window exists.
        /// </summary>
        private void HostWindowOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateButtonsWindowPosition();

        }

        private void UpdateButtonsWindowPosition()
        {
            if (buttonsWindow != null)
            {
                buttonsWindow.UpdateAnchorFromWindowPosition();
            }
        }


        /// <summary>
        /// Shows a warning notification whenever TwoDImageAligned becomes the selected part type;
        /// the new item is compared by its string form.
        /// </summary>
        private void cbToothPartType2Load_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0].ToString() == ToothPartType.TwoDImageAligned.ToString())
                {
                    DentalGUIHelper.SolverenNotification.Show("SelectLoadedFilesFromSceneControl.2DImage.Warning", "SelectLoadedFilesFromSceneControl.Title");
                }
            }

        }

        /// <summary>
        /// If the default selection is TwoDImageAligned but PossiblePartTypes no longer contains
        /// it, falls back to the first remaining type. This needs PossiblePartTypes to be non-null
        /// and non-empty.
        /// </summary>
        private void cbToothPartType2Load_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.PossiblePartTypesDefaultSelection == ToothPartType.TwoDImageAligned && !this.PossiblePartTypes.Contains(ToothPartType.TwoDImageAligned))
            {
                this.PossiblePartTypesDefaultSelection = this.PossiblePartTypes[0];
            }

        }
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tears down in an order that matters. Event handlers and the jaw lock are released first.
        /// A scene-file scene is removed from the shared dictionary and the closed event is raised
        /// while Scene still returns it. The scene is cleared and disposed before the viewer host,
        /// because Scene reads through viewerHost.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            InitHostWindowEvents();

            if (Window.GetWindow(this) != null)
            {
                Window.GetWindow(this).Closing -= Window_Closing;
            }

            if (overlayHost?.HostWindow != null)
            {
                overlayHost.HostWindow.Loaded -= HostWindow_Loaded;
            }

            _toothSelectionDisabledLock?.Dispose();
            _toothSelectionDisabledLock = null;

            if (_menuManager != null)
            {
                _menuManager.TouchScreenResetToggleButtons();
                _menuManager = null;
            }

            // Only a scene-file instance discards the file's loaded data; the secondary-scene case
            // is handled by the next block.
            if (_sceneFile != null)
            {
                if (Scene != null)
                {
                    OpenedScenesFromSceneFile.Remove(Scene);
                    SceneFromSceneFileClosed?.Invoke(Scene);
                }
                _sceneFile.DisposeAndDiscardEverythingIncludingLoadedData();
                _sceneFile = null;
            }

            // The secondary view is disposed and the copied jaw is cleared. A scene-file jaw is
            // only dropped, never cleared here.
            if (_secondaryView != null)
            {
                _secondaryView.Dispose();
                Jaw?.Clear();
                _secondaryView = null;
            }

            Jaw = null;

            if (Scene != null)
            {
                Scene.BackColorChanged -= SceneOnBackColorChanged;

                Scene.OnMouseMoveOverObject -= Scene_OnMouseMoveOverObject;
                Scene.ClearScene();

                Scene.Dispose();
                // Setting null goes through viewerHost.ChangeScene, so viewerHost must still be
                // set at this point.
                Scene = null;
            }


            if (buttonsWindow != null)
            {
                buttonsWindow.Dispose();
                buttonsWindow = null;
            }

            // Removes the deferred D3D setup in case the control is disposed before it ever
            // loaded.
            Loaded -= InitializeWPFViewer;

            if (viewerHost != null)
            {
                viewerHost.SceneContainer.Loaded -= InitializeWPFViewer;
                viewerHost.Dispose();
                viewerHost = null;
            }
            Viewer.GarbageCollector();
        }

        public void Dispose()
        {
            Dispose(true);

            // Take yourself off the list of objects in the Heap to be finalized
            System.GC.SuppressFinalize(this);
        }
    }
}
