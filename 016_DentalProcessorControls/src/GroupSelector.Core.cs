/*
 * Shows the parts of a scene, or of a jaw when there is no scene, in three WPF trees: one grouped
 * by visibility group name and part kind, one per tooth, and one of hidden parts. The constructor
 * subscribes to scene and jaw events, creates two dispatcher timers and builds the trees once.
 * Later builds are merged into the trees already shown. Right clicks on an entry collect the
 * objects below it and open a WinForms context menu; the chosen entry runs in
 * OnToothPartListEvents and is read from its Name and Tag. Hotkeys toggle the visibility of tree
 * entries. Dispose undoes the subscriptions and clears the pending update queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using UserControl = System.Windows.Controls.UserControl;

namespace DentalProcessorControls
{
    /// <summary>
    /// The group selector tool window: the scene's parts in a tree of groups, a tree of teeth and a list of hidden parts,
    /// each with a visibility check box and an opacity slider.
    /// </summary>
    public partial class GroupSelector : UserControl, IDisposable, IHotkeyHandler, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the parts whose visibility the user changed with a check box.
        /// </summary>
        public static event VisibilityChangedByUserEventHandler VibilityChangedByUser;

        public event PropertyChangedEventHandler PropertyChanged;

        // Changes queued by the event handlers, one entry per viewer object ID, drained by OnUpdateTimer.
        private readonly Dictionary<int, KeyValuePair<WeakReferenceT<ViewerObject>, ToothChangedReason>> m_PendingViewerObjectIDUpdateList =
            new Dictionary<int, KeyValuePair<WeakReferenceT<ViewerObject>, ToothChangedReason>>();
        /// <summary>
        /// Created at Background priority with a 100 ms interval, so queued updates are handled in
        /// batches after more urgent dispatcher work.
        /// </summary>
        private DispatcherTimer m_UpdateTimer;
        /// <summary>
        /// Ticks once a second; it is set to null in Dispose after its handler is removed.
        /// </summary>
        private DispatcherTimer _IlluminationAcquirationTimer;
        private readonly List<ViewerObject.IlluminationAcquiration> _illumns = new List<ViewerObject.IlluminationAcquiration>();
        private readonly ToothPartVisibilityView _hiddenList = new ToothPartVisibilityView();
        /// <summary>
        /// Set by the first BuildTree and bound to the group tree; later builds are merged into
        /// this instance, so the binding never changes.
        /// </summary>
        private ToothPartVisibilityView _treeGroupRoot;
        private ToothPartVisibilityView _treeTeethRoot;
        /// <summary>
        /// Reset at the start of every BuildTree, so part types collected by an earlier build never
        /// count as already grouped in a later one.
        /// </summary>
        private List<ToothPartTypeCollection> _groups;
        private bool _doOnMouseEnterObject;
        private bool _IsMouseInTheScene;
        private bool _SliderIsBeingDragged;
        private bool _disposed;
        private readonly Brush _GroupSelectorForegroundBrush = SystemColors.ControlTextBrush;
        private readonly Brush _GroupSelectorHighlightedForegroundBrush = Brushes.OrangeRed;

        /// <summary>
        /// A null scene gives a null jaw, and BuildTree then returns at once, leaving the trees
        /// empty.
        /// </summary>
        public GroupSelector(Scene scene) : this(scene, scene?.Jaw)
        {
        }

        /// <summary>
        /// The selector of a scene whose jaw is not the scene's own (a scene file shown beside the main scene).
        /// </summary>
        public GroupSelector(Scene scene, Jaw jaw)
        {
            InitializeComponent();
            Scene = scene;
            Jaw = jaw;

            // A DispatcherTimer is created stopped, and the constructor starts neither timer.
            m_UpdateTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(100) };
            m_UpdateTimer.Tick += OnUpdateTimer;
            _IlluminationAcquirationTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _IlluminationAcquirationTimer.Tick += _IlluminationAcquirationTimer_Tick;

            // The handler is subscribed before the list is bound and filled, so the manual call
            // below and any later changes reach it.
            _hiddenList.CollectionChanged += _hiddenList_CollectionChanged;
            hiddentree.ItemsSource = _hiddenList;

            if (Scene != null)
            {
                Scene.OnVisibilityGroupNameChanged += _scene_OnVisibilityGroupNameChanged;
                Scene.MouseEnter += Scene_MouseEnter;
                Scene.MouseLeave += Scene_MouseLeave;
            }
            if (Jaw != null)
            {
                Jaw.OnToothPartChangedInAnyThread += _jaw_OnToothPartChangedInAnyThread;
            }

            // BuildTree needs Scene and Jaw, so it must run after they are set and after the scene
            // events are subscribed.
            BuildTree();
            // Runs the handler once by hand with null event args, so whatever it derives from the
            // hidden list matches the list's content after the first build.
            _hiddenList_CollectionChanged(_hiddenList, null);
        }

        public Scene Scene { get; }

        public Jaw Jaw { get; }

        /// <summary>
        /// The selector is never taller than its owner window and follows the window's height.
        /// </summary>
        public void InitializeDynamicHeight(Window owner)
        {
            // A null owner leaves MaxHeight unchanged.
            if (owner == null)
                return;
            MaxHeight = owner.ActualHeight;
            // The lambda captures the owner and is never removed, so it updates the height for as
            // long as the owner raises SizeChanged.
            owner.SizeChanged += (s, e) => MaxHeight = owner.ActualHeight;
        }

        public bool TouchScreenButtonVisibilityButtonIsChecked
        {
            get => (bool)GetValue(TouchScreenButtonVisibilityButtonIsCheckedProperty);
            set => SetValue(TouchScreenButtonVisibilityButtonIsCheckedProperty, value);
        }

        public bool TouchScreenButtonVisibilityButtonIsVisible
        {
            get => (bool)GetValue(TouchScreenButtonVisibilityButtonIsVisibleProperty);
            set => SetValue(TouchScreenButtonVisibilityButtonIsVisibleProperty, value);
        }

        /// <summary>
        /// While set, the parts of the jaw opposite to the one being worked on are hidden.
        /// </summary>
        public bool AutoHideOpposingJawActive { get; set; }

        public void InvokePropertyChanged(string propertyName)
        {
            // Lets the dependency property callbacks, which are static, raise the instance's
            // change notification.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // The check button shows or hides the whole tree of the touch screen layout.
        private static void TouchScreenButtonVisibilityButtonIsChecked_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is GroupSelector gs)
            {
                // The property's new value alone decides the visibility; Collapsed also frees the
                // space in the layout.
                gs.contentContainer.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                gs.InvokePropertyChanged(nameof(TouchScreenButtonVisibilityButtonIsChecked));
            }
        }

        // The button is only shown where a touch screen is present.
        private static object TouchScreenButtonVisibilityButtonIsVisible_CoerceValue(DependencyObject d, object baseValue)
        {
            // Returns false whenever the requested value is false or WPF reports no tablet
            // devices, so the button can only appear on touch hardware.
            return (bool)baseValue && Tablet.TabletDevices.Count > 0;
        }

        /// <summary>
        /// A part passes the group filter when it belongs to the jaw the selector shows: it lies on the same side
        /// (upper or lower) as the jaw's parts, or has no side.
        /// </summary>
        private bool? IncludeGroupPartFilterFunction(Tooth tooth, ToothPart tp)
        {
            // Returns null for a missing part, which means undecided rather than excluded; the
            // negating variant keeps null unchanged.
            if (tp == null)
            {
                return null;
            }
            if (tp.IsDisposedViewerObject)
            {
                return false;
            }
            // An explicit tooth takes precedence over the part's own tooth. A part with neither is
            // always included, as is every part when there is no jaw.
            var restriction = tooth ?? tp.Tooth;
            return restriction == null || Jaw == null || Jaw.Teeth.Contains(restriction);
        }

        private bool? IncludeGroupPartFilterFunctionOpposit(Tooth tooth, ToothPart tp)
        {
            var include = IncludeGroupPartFilterFunction(tooth, tp);
            // Inverts a decision but keeps null: true becomes false, false becomes true, and null
            // stays null.
            return include.HasValue ? !include.Value : null;
        }

        /// <summary>
        /// A part is in the treatment plan's view when the group filter takes it and it is not hidden for the plan.
        /// </summary>
        private bool? IncludeGroupPartFilterFunctionForTreatmentPlanOptionIncludesThisPart(Tooth tooth, ToothPart tp)
        {
            var include = IncludeGroupPartFilterFunction(tooth, tp);
            // False and null from the base filter are returned unchanged; only parts the base
            // filter accepts are checked further.
            if (include != true)
            {
                return include;
            }
            // Without treatment plan options every accepted part is included; with them, only the
            // parts currently visible.
            return Jaw?.TreatmentPlanOptions == null || tp.Visible;
        }

        private bool? IncludeGroupPartFilterFunctionForTreatmentPlanOptionIncludesThisPartOpposit(Tooth tooth, ToothPart tp)
        {
            var include = IncludeGroupPartFilterFunctionForTreatmentPlanOptionIncludesThisPart(tooth, tp);
            // Same inversion as the group filter's opposite: null stays null.
            return include.HasValue ? !include.Value : null;
        }

        /// <summary>
        /// Rebuilds the three trees from the scene: a group per visibility group name and per part kind, a node per
        /// tooth, and the hidden parts. The new trees are merged into the shown ones, so open nodes stay open.
        /// </summary>
        private void BuildTree()
        {
            // After Dispose, or with no jaw, nothing is built, so events that arrive late cannot
            // fill the trees again.
            if (_disposed || Jaw == null)
            {
                return;
            }

            _groups = new List<ToothPartTypeCollection>();
            // Every reconstruction type is passed to each group, so no group is narrowed by
            // reconstruction type here.
            var allReconstructionTypes = new ReconstructionTypeCollection(Enum.GetValues<ReconstructionType>());
            var newGroupRoot = new ToothPartVisibilityView();

            // Takes a snapshot with ToList so the grouping below does not enumerate the live
            // collection. Without a scene only the jaw's parts are used, and parts with a
            // visibility group name then come only from the jaw.
            var objects = Scene != null ? Scene.ViewerObjects.ToList() : Jaw.AllParts.Cast<ViewerObject>().ToList();
            // Objects without a visibility group name, and disposed ones, get no name group. Each
            // distinct name becomes one group, for example two objects named "A" and one named "B"
            // give the groups A and B.
            foreach (var byName in objects.Where(o => !o.IsDisposedViewerObject && !string.IsNullOrEmpty(o.VisibilityGroupName)).GroupBy(o => o.VisibilityGroupName))
            {
                var group = new ToothPartVisibilityView { NameBeforeTranslation = byName.Key, Parent = newGroupRoot };
                foreach (var o in byName)
                {
                    // Tooth parts get the tooth part view; all other viewer objects get the
                    // generic one.
                    group.Add(o is ToothPart tp ? new ToothPartVisibilityView(tp, true) { Parent = group } : new ToothPartVisibilityView(o) { Parent = group });
                }
                newGroupRoot.Add(group);
                // Initialize runs after the group has its children and parent, so the callback
                // sees the complete group.
                group.Initialize(OnInitialize);
            }

            AddGroup(Jaw, ToothPartTypeCollection.ScanData, allReconstructionTypes, "ScanData", newGroupRoot);
            AddGroup(Jaw, ToothPartTypeCollection.Preparations, allReconstructionTypes, "Preparations", newGroupRoot);
            AddGroup(Jaw, ToothPartTypeCollection.Reconstructions, allReconstructionTypes, "Reconstructions", newGroupRoot);
            AddGroup(Jaw, ToothPartTypeCollection.ImplantPartsToLoadFromLibrary, allReconstructionTypes, "ImplantParts", newGroupRoot);
            var grouped = _groups.SelectMany(g => g).ToList();
            // OtherParts takes the jaw's distinct part types that are in no collection held by
            // _groups at this point. Its content therefore depends on this call running after the
            // four groups above.
            AddGroup(Jaw, new ToothPartTypeCollection(Jaw.AllParts.Select(p => p.PartType).Distinct().Where(t => !grouped.Contains(t))), allReconstructionTypes, "OtherParts", newGroupRoot);
            // Sets the parent of every top-level group, including the ones created by AddGroup, so
            // each child points at newGroupRoot.
            foreach (var child in newGroupRoot)
            {
                child.Parent = newGroupRoot;
            }

            var newTeethRoot = new ToothPartVisibilityView();
            // Teeth without parts get no node, and each tooth node lists only the part types that
            // the tooth actually has.
            foreach (var tooth in Jaw.Teeth.Where(t => t.Parts.Count > 0))
            {
                var types = new ToothPartTypeCollection(tooth.Parts.Select(p => p.PartType).Distinct());
                // The single-tooth list restricts the node to that tooth's parts.
                var toothView = new ToothPartVisibilityView(Jaw, types, allReconstructionTypes, tooth.Name, Key.None, true, new List<Tooth> { tooth }) { Parent = newTeethRoot };
                newTeethRoot.Add(toothView);
                toothView.Initialize(OnInitialize);
            }

            // The hidden list is locked here and in showAll_Click, which suggests it is also
            // touched from outside this build.
            lock (_hiddenList)
            {
                // Only adds entries: a hidden object already in the list is skipped, and this loop
                // never removes anything.
                foreach (var o in objects.Where(o => !o.Visible && !o.IsDisposedViewerObject))
                {
                    if (FindPartInTree(_hiddenList, o) == null)
                    {
                        _hiddenList.Add(o is ToothPart tp ? new ToothPartVisibilityView(tp, true) : new ToothPartVisibilityView(o));
                    }
                }
            }

            // The first build binds the new roots directly; later builds merge, so expanded nodes
            // and the bindings stay as they are.
            if (_treeGroupRoot == null)
            {
                _treeGroupRoot = newGroupRoot;
                _treeTeethRoot = newTeethRoot;
                foreach (var o in objects)
                {
                    // Removing before adding keeps each object to one subscription even when it is
                    // reached more than once. This happens only on the first build.
                    o.OnVisibilityChanged -= p_OnVisibilityChanged;
                    o.OnVisibilityChanged += p_OnVisibilityChanged;
                }
                grouptree.ItemsSource = _treeGroupRoot;
                toothtree.ItemsSource = _treeTeethRoot;
            }
            else
            {
                // Each root is locked while it is merged, in the same way as the hidden list
                // above.
                lock (_treeGroupRoot)
                {
                    UpdateTree(_treeGroupRoot, newGroupRoot);
                }
                lock (_treeTeethRoot)
                {
                    UpdateTree(_treeTeethRoot, newTeethRoot);
                }
            }
        }

        /// <summary>
        /// The jaw of the first tooth part that has one.
        /// </summary>
        private static Jaw GetJawFromToothParts(List<ToothPart> parts)
        {
            // Parts without a jaw are skipped; null parts or no jaw at all give null.
            return parts?.Select(p => p.Jaw).FirstOrDefault(j => j != null);
        }

        /// <summary>
        /// Checked when the condition holds for every part, unchecked when for none, indeterminate otherwise.
        /// </summary>
        private static CheckState CheckStateConfigurator(List<ViewerObject> parts, CheckStateConfiguratorDelegate condition)
        {
            // An empty or null list counts as unchecked, not indeterminate.
            if (parts == null || parts.Count == 0)
            {
                return CheckState.Unchecked;
            }
            int count = parts.Count(p => condition(p));
            // For example, 3 parts of which 2 meet the condition give Indeterminate; 3 of 3 give
            // Checked; 0 of 3 give Unchecked.
            return count == 0 ? CheckState.Unchecked : count == parts.Count ? CheckState.Checked : CheckState.Indeterminate;
        }

        /// <summary>
        /// Runs the entry of the parts' context menu that was clicked. Entries carry the parts or the restricting
        /// teeth in their Tag, the texture light influence entries a TextureLightInfluenceData.
        /// </summary>
        private static void OnToothPartListEvents(object sender, EventArgs e)
        {
            var item = sender as ToolStripItem;
            if (item == null)
            {
                return;
            }

            // Texture light influence entries write the value to every object in their list,
            // redraw through the first object's viewer and return. They skip the shared handling
            // below.
            if (item.Tag is TextureLightInfluenceData tli)
            {
                foreach (var vobj in tli.vobjs)
                {
                    vobj.SetMeshData_Double("TextureLightInfluence", tli.value);
                }
                tli.vobjs.FirstOrDefault()?.Viewer?.EnforceDrawNow();
                return;
            }

            var teeth = item.Tag as List<Tooth>;
            // A List<ViewerObject> tag is used as it is. A List<Tooth> tag is turned into the
            // teeth's distinct parts. Any other tag ends the handler.
            var parts = item.Tag as List<ViewerObject> ?? teeth?.SelectMany(t => t.Parts).Distinct().Cast<ViewerObject>().ToList();
            if (parts == null)
            {
                return;
            }
            if (teeth == null)
            {
                // When the tag held parts, the teeth are derived from the tooth parts among them,
                // so the tooth entries below always have a list to work on.
                teeth = parts.OfType<ToothPart>().SelectMany(p => p.Teeth).Distinct().ToList();
            }
            var menuItem = item as ToolStripMenuItem;
            // The first object that has a viewer decides which viewer is redrawn and used for
            // rotation or the real context menu.
            Viewer viewer = parts.Select(p => p.Viewer).FirstOrDefault(v => v != null);

            switch (item.Name)
            {
                case "ZoomToObject":
                    parts.ForEach(p => p.ZoomToObject());
                    break;
                case "Opacity.100":
                case "Opacity.90":
                case "Opacity.75":
                case "Opacity.50":
                case "Opacity.25":
                case "Opacity.10":
                    // The percentage comes from the entry's name: "Opacity.75" gives 75 / 100.0 =
                    // 0.75. Objects whose opacity is fixed for users are left out.
                    double opacity = int.Parse(item.Name.Substring("Opacity.".Length)) / 100.0;
                    parts.Where(p => !p.OpacityIsFixedForUsers).ToList().ForEach(p => p.Opacity = opacity);
                    break;
                case "Wireframe":
                    // Toggle entries set the opposite of the item's current check state. A
                    // ToolStripItem that is not a menu item has no check state and always turns
                    // the option on.
                    bool wireframe = menuItem?.CheckState != CheckState.Checked;
                    parts.ForEach(p => p.Wireframe = wireframe);
                    break;
                case "Outline":
                    bool outline = menuItem?.CheckState != CheckState.Checked;
                    parts.ForEach(p => p.Outline = outline);
                    break;
                case "AddOutlines":
                    parts.ForEach(p => p.Outline = true);
                    break;
                case "RemoveOutlines":
                    parts.ForEach(p => p.Outline = false);
                    break;
                case "FlatShadingOnly":
                    bool flat = menuItem?.CheckState != CheckState.Checked;
                    parts.ForEach(p => p.FlatShadingOnly = flat);
                    break;
                case "PointCloud":
                    bool pointCloud = menuItem?.CheckState != CheckState.Checked;
                    parts.ForEach(p => p.PointCloud = pointCloud);
                    break;
                case "TextureColorEnabled":
                    bool texturing = menuItem?.Checked != true;
                    // Only objects with a non-null Show2DTexturing value are changed; the others
                    // have no texture setting.
                    parts.Where(p => p.Show2DTexturing != null).ToList().ForEach(p => p.Show2DTexturing = texturing);
                    break;
                case "Dicom.UseStippleAlpha":
                    var dicoms = parts.OfType<DicomObject>().ToList();
                    // When every DICOM object already uses stipple alpha, all are switched off;
                    // otherwise all are switched on. With no DICOM objects nothing changes.
                    bool stipple = !dicoms.All(d => d.UseStippleAlpha);
                    dicoms.ForEach(d => d.UseStippleAlpha = stipple);
                    break;
                case "ToothSelectedOn":
                    // The entry's name carries the current state: "On" deselects the teeth, while
                    // "Off" and "Mixed" select all of them.
                    teeth.ForEach(t => t.Selected = false);
                    break;
                case "ToothSelectedOff":
                case "ToothSelectedMixed":
                    teeth.ForEach(t => t.Selected = true);
                    break;
                case "ShowCutHere":
                    var cutPart = parts.OfType<ToothPart>().FirstOrDefault();
                    var cutJaw = GetJawFromToothParts(parts.OfType<ToothPart>().ToList());
                    if (cutPart != null && cutJaw?.CutViewController != null)
                    {
                        // Moves the cut plane to the world-space center of the first tooth part,
                        // using the jaw of the first tooth part that has one.
                        cutJaw.CutViewController.CutMatrix = Matrix4.Translation(cutPart.MatrixToWorld * cutPart.GetCenter());
                    }
                    break;
                case "ModelCreatorLibraryInfo":
                    ShowTeethInfo(item.Text, teeth, t => string.Join(", ", t.GetAllPartsByType(ToothPartTypeCollection.ModelBuilderHelperParts).Select(p => p.Name)));
                    break;
                case "ImplantConfigInfo":
                    ShowTeethInfo(item.Text, teeth, t => t.ImplantConfig?.ToString());
                    break;
                case "LibraryModelInfo":
                    // Parts without a part type are left out; each remaining part is shown by file
                    // name, or by name when there is none, and empty names are dropped.
                    ShowTeethInfo(item.Text, teeth, t => string.Join(", ", t.Parts.Where(p => p.PartType != ToothPartType.None).Select(p => p.FileName ?? p.Name).Where(n => !string.IsNullOrEmpty(n))));
                    break;
                case "ToothColorName":
                    ShowTeethInfo(item.Text, teeth, t => t.ToothColor);
                    break;
                case "ShowMaterialName":
                    ShowTeethInfo(item.Text, teeth, t => string.IsNullOrWhiteSpace(t.MaterialName) ? t.Material : t.MaterialName);
                    break;
                case "ShowRealContextMenu":
                    // The viewer's own menu is opened for the first object only.
                    viewer?.ShowContextMenu(parts[0]);
                    break;
                default:
                    // Every RotateViewTo and TiltViewTo entry goes to the same method, which reads
                    // the direction from the entry's name.
                    if (item.Name.StartsWith("RotateViewTo") || item.Name.StartsWith("TiltViewTo"))
                    {
                        RotateViewTo(viewer, item.Name, teeth);
                    }
                    break;
            }
            // One redraw after the change, so several objects set in a loop are drawn together.
            viewer?.EnforceDrawNow();
        }

        private static void ShowTeethInfo(string caption, List<Tooth> teeth, Func<Tooth, string> info)
        {
            // One line per tooth as "name: info"; a null info is shown as "-".
            var lines = teeth.Select(t => t.Name + ": " + (info(t) ?? "-"));
            SolverenMessageBox.Show(string.Join(Environment.NewLine, lines), caption);
        }

        /// <summary>
        /// Turns the view to look along a direction of the teeth: the insertion direction, or against the occlusal,
        /// mesial or buccal axis; the "InInsertionPlane" entries first lay the axis into the plane normal to the
        /// insertion direction.
        /// </summary>
        private static void RotateViewTo(Viewer viewer, string entry, List<Tooth> teeth)
        {
            // Without a viewer or teeth there is no axis to turn to, so the view stays as it is.
            if (viewer == null || teeth == null || teeth.Count == 0)
            {
                return;
            }
            var insertion = Tooth.AxisInsertionForBridge(teeth);
            // Axes of several teeth are summed and normalized, which gives their mean direction
            // for a bridge.
            var occlusal = teeth.Select(t => t.AxisOcclusal).Aggregate(Vec3.Zero, (a, b) => a + b).GetNormalized();
            var mesial = teeth.Select(t => t.AxisMesial).Aggregate(Vec3.Zero, (a, b) => a + b).GetNormalized();
            Vec3 direction;
            // The first matching word wins, checked in the order Mesial, Buccal, Occlusal; a name
            // with none of them looks against the insertion direction.
            if (entry.Contains("Mesial"))
            {
                direction = -mesial;
            }
            else if (entry.Contains("Buccal"))
            {
                // The buccal direction is the normalized cross product of the mesial and occlusal
                // axes, negated.
                direction = -mesial.Cross(occlusal).GetNormalized();
            }
            else if (entry.Contains("Occlusal"))
            {
                direction = -occlusal;
            }
            else
            {
                direction = -insertion;
            }
            if (entry.Contains("InInsertionPlane"))
            {
                // For example, "RotateViewToMesialInInsertionPlane" removes from -mesial its
                // component along the insertion direction and normalizes the rest.
                direction = direction.GetOrthogonalized(insertion).GetNormalized();
            }
            viewer.ViewDirection = direction;
        }

        private void Scene_MouseEnter(object sender, EventArgs e)
        {
            // The first move over an object after entering the scene counts as entering that object.
            _IsMouseInTheScene = true;
            _doOnMouseEnterObject = true;
        }

        private void Scene_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the scene also cancels any pending first entry, so the next entry into the
            // scene starts fresh.
            _IsMouseInTheScene = false;
            _doOnMouseEnterObject = false;
        }

        /// <summary>
        /// A right click on an entry opens the context menu for the objects below it.
        /// </summary>
        private void tree_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click already handled further down, for example by an inner control, opens no
            // second menu.
            if (e.Handled)
            {
                return;
            }
            var view = DentalGUIHelper.TreeViewHelper.GetTreeViewItemUnderMouse(e)?.Header as ToothPartVisibilityView;
            if (view == null)
            {
                return;
            }
            var parts = new List<ViewerObject>();
            CollectViewerObjects(view, parts);
            // The teeth are taken from the collected tooth parts, so a group entry gives every
            // tooth its parts belong to.
            var teeth = parts.OfType<ToothPart>().SelectMany(p => p.Teeth).Distinct().ToList();
            // The menu also gets the entry's own tooth restriction and name.
            ShowContextMenuForParts(parts, teeth, view.ToothRestriction, view.Name);
            e.Handled = true;
        }

        private static void CollectViewerObjects(ToothPartVisibilityView view, List<ViewerObject> objects)
        {
            // Walks the entry and its children depth-first; an object reached through two entries
            // is added only once.
            if (view.ViewerObject != null && !objects.Contains(view.ViewerObject))
            {
                objects.Add(view.ViewerObject);
            }
            foreach (var child in view)
            {
                CollectViewerObjects(child, objects);
            }
        }

        private void showAll_Click(object sender, RoutedEventArgs e)
        {
            // Shows every hidden part; with none hidden, hides every part of the group tree.
            List<ToothPartVisibilityView> views;
            // The list is copied under the lock and changed outside it, so setting visibility does
            // not run inside the lock or while the list itself is being enumerated.
            lock (_hiddenList)
            {
                views = _hiddenList.ToList();
            }
            if (views.Count > 0)
            {
                // Showing every hidden entry is tried first; the group tree is only hidden when
                // the hidden list is empty.
                views.ForEach(v => v.IsVisible = true);
            }
            else if (_treeGroupRoot != null)
            {
                _treeGroupRoot.IsVisible = false;
            }
            // One redraw after all entries have changed.
            Scene?.EnforceDrawNow();
        }

        /// <summary>
        /// Toggles the visibility of the first entry whose hotkey is the key.
        /// </summary>
        public bool HandleHotkey(object sender, Key key)
        {
            // Key.None never matches, so entries without a hotkey cannot be toggled by it.
            if (key == Key.None)
            {
                return false;
            }
            // The group tree is searched before the teeth tree, so a key used in both toggles only
            // the group entry.
            foreach (var root in new[] { _treeGroupRoot, _treeTeethRoot })
            {
                var view = root == null ? null : FindByHotkey(root, key);
                if (view != null)
                {
                    // True becomes false, while false and null become true, so an indeterminate
                    // entry is shown in full.
                    view.IsVisible = view.IsVisible != true;
                    OnVisibilityChangedByUser(view);
                    Scene?.EnforceDrawNow();
                    return true;
                }
            }
            return false;
        }

        private static ToothPartVisibilityView FindByHotkey(ToothPartVisibilityView view, Key key)
        {
            // Pre-order search: a child is checked before its own children, and the first match in
            // tree order is returned.
            foreach (var child in view)
            {
                if (child.Hotkey == key)
                {
                    return child;
                }
                var found = FindByHotkey(child, key);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void Dispose()
        {
            // A second call does nothing, because the timers and subscriptions are already
            // released.
            if (_disposed)
            {
                return;
            }
            // Set first, so BuildTree returns at once for any event that still arrives during
            // disposal.
            _disposed = true;
            m_UpdateTimer.Stop();
            m_UpdateTimer.Tick -= OnUpdateTimer;
            DisableIlluminationAcquiration();
            _IlluminationAcquirationTimer.Tick -= _IlluminationAcquirationTimer_Tick;
            _IlluminationAcquirationTimer = null;
            _hiddenList.CollectionChanged -= _hiddenList_CollectionChanged;
            if (Scene != null)
            {
                Scene.OnVisibilityGroupNameChanged -= _scene_OnVisibilityGroupNameChanged;
                Scene.MouseEnter -= Scene_MouseEnter;
                Scene.MouseLeave -= Scene_MouseLeave;
                // Walks the scene's current objects; objects no longer in the scene keep their
                // handlers.
                foreach (var o in Scene.ViewerObjects)
                {
                    o.OnVisibilityChanged -= p_OnVisibilityChanged;
                    o.OnMouseEnterObject -= ViewerObject_OnMouseEnterObject;
                    o.OnMouseLeaveObject -= ViewerObject_OnMouseLeaveObject;
                    o.OnMouseMoveOverObject -= ViewerObject_OnMouseMoveOverObject;
                }
            }
            if (Jaw != null)
            {
                Jaw.OnToothPartChangedInAnyThread -= _jaw_OnToothPartChangedInAnyThread;
            }
            // The queue is cleared under the same lock the producers use, so an entry added
            // concurrently is not lost half-way through the clear.
            lock (m_PendingViewerObjectIDUpdateList)
            {
                m_PendingViewerObjectIDUpdateList.Clear();
            }
        }
    }
}
