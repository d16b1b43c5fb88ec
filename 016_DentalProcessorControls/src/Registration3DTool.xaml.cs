using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalServices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;


namespace DentalProcessorControls
{
    [Registration3DToolIsCompatibleWithTheseOtherProcessors(typeof(DentalProcessors.FreeformProcessor), typeof(DentalProcessors.CorrectPlacementProcessor), typeof(DentalProcessors.CorrectPlacementProcessorNew))]
    public partial class Registration3DTool : IRegistration3DTool, IUndoRedo, IMouseOverHandler
    {

        #region Constants

        private const string MANUAL_CANCEL_BUTTON = "manualCancelButton";

        #endregion

        #region Private Members

        private ICommand _ListBoxItemMouseEnterCommand;

        private ICommand _ListBoxItemMouseLeaveCommand;
        private RotationControl _rotationControl;

        protected Dictionary<ViewerObject, MouseColliderState> _MouseColliderDic = new Dictionary<ViewerObject, MouseColliderState>();


        private Dictionary<ViewerObject, bool> _visibilityDic;




        private bool _IsCheckBoxScalingAllowed;

        private bool _AllowClicksOnAllVisibleObjects;

        private bool? _IgnoreMouseClicks;
        

        private bool _RegistationBestFitShowAdvancedParameters;

        private AsyncAwaitHelper _asyncHelperBestFit;

        private List<IDisposable> _temporaryDisabledLocks;

        private Brush _GrayBrush;
        private Brush _BrandBrush;

        private RenderEffectProvider.SollaDorTemporaryDisabledLock registrationBrushSollaDorLock;
        private DistanceToAntagonistVisualizationLock m_DistanceToAntagonistVisualizationLock;

        private FreeformSettings _FreeformSettingsBackUp;

        private DentalToolWindow _popUp;

        private List<ViewerObject> _viewerObjectsOnCtrlDown;
        private bool _UserControl_LoadedOnce;

        #endregion

        #region Construction

        /// <summary>
        /// Registration within one scene: parts of scene are moved onto other parts of it.
        /// </summary>
        public Registration3DTool(Scene scene)
            : this(scene, null)
        {
        }

        /// <summary>
        /// Registration of the parts of secondaryScene (the ones moved) onto the parts of scene (the
        /// fixed target). With secondaryScene null, both sides are in scene.
        /// </summary>
        public Registration3DTool(Scene scene, Scene secondaryScene)
        {
            Scene = scene;
            SecondaryScene = secondaryScene;
            InitializeComponent();
            Loaded += Registration3DTool_Loaded;
        }

        /// <summary>
        /// The first time the tool is shown, the objects that can be picked are made mouse colliders
        /// (Dispose restores them) and the additional floating parts are listed.
        /// </summary>
        private void Registration3DTool_Loaded(object sender, RoutedEventArgs e)
        {
            if (_UserControl_LoadedOnce)
                return;
            _UserControl_LoadedOnce = true;
            StoreMouseColliders();
            HandleAdditionalFloatingParts();
        }

        #endregion

        #region Point associations

        /// <summary>
        /// The picked point pairs by their number.
        /// </summary>
        private readonly Dictionary<int, PointAssociation> m_PointAssociations = new Dictionary<int, PointAssociation>();

        /// <summary>
        /// The scene the tool works in; the fixed target when a secondary scene is given.
        /// </summary>
        public Scene Scene { get; }

        /// <summary>
        /// The scene of the parts that are moved, or null when both sides are in Scene.
        /// </summary>
        public Scene SecondaryScene { get; }

        /// <summary>
        /// True while the next pick is the From point (on a part that is moved), false while it is
        /// the To point of the pair.
        /// </summary>
        public bool RegisterFromMode { get; set; } = true;

        public System.Drawing.Color ColorFrom { get; set; } = System.Drawing.Color.Red;

        public System.Drawing.Color ColorTo { get; set; } = System.Drawing.Color.Green;

        /// <summary>
        /// When set, only these parts can take the From points (the parts that are moved).
        /// </summary>
        public List<ViewerObject> RestrictFromClicksToThisParts { get; set; } = new List<ViewerObject>();

        /// <summary>
        /// When set, only these parts can take the To points (the fixed parts).
        /// </summary>
        public List<ViewerObject> RestrictToClicksToThisParts { get; set; } = new List<ViewerObject>();

        /// <summary>
        /// By default RestrictFromClicksToThisParts all move together with the clicked parts; set, only
        /// the parts that were clicked on move.
        /// </summary>
        public bool DoNotAddRestrictFromClicksToThisPartsToMovedParts { get; set; }

        public bool UseSecondarySceneInseadOfMainScenrForAdditionalFloatingParts { get; set; }

        /// <summary>
        /// Drops imported margin lines from the floating parts offered.
        /// </summary>
        public bool FloatingPartsRemoveImportedMargin { get; set; }

        /// <summary>
        /// Lets the start button run with no point pair (registration by the parts' centres).
        /// </summary>
        public bool AllowStartButtonWithNoPointsForCenterPointRegistration { get; set; } = true;

        /// <summary>
        /// Offers scaling in the tool (its scaling check box).
        /// </summary>
        public bool AllowScaling
        {
            get { return IsCheckBoxScalingAllowed; }
            set { IsCheckBoxScalingAllowed = value; }
        }

        /// <summary>
        /// Brush marks take part in undo and redo through BrushSelectionUndoRedo.
        /// </summary>
        public bool UseBrushSelectionUndoRedo { get; set; }

        /// <summary>
        /// The move of the last registration; identity before one and after undo.
        /// </summary>
        public Matrix4 CurrentMoveMatrix { get; set; } = Matrix4.Identity;

        /// <summary>
        /// The texture the registration brush marks in; -1 while no brush was opened.
        /// </summary>
        public int Registration3DToolBrushTextureID
        {
            get { return m_Registration3DToolBrush != null ? m_Registration3DToolBrush.TextureID : -1; }
        }

        /// <summary>
        /// The texture of the false colour (distance) display.
        /// </summary>
        public int FalseColorTextureID
        {
            get { return _FalseColorTextureID; }
        }

        public bool IsRegistration3DToolBrushOpened
        {
            get { return m_Registration3DToolBrushWindow != null; }
        }

        /// <summary>
        /// True while the distances are shown in false colours.
        /// </summary>
        public bool IsShowDistanceActive
        {
            get { return _FalseColorBarEnabled; }
        }

        public event IRegistration3DTool.PreRegistrationEventHandler PreRegistrationEvent;

        public event IRegistration3DTool.OnRegistrationEventHandler OnRegistrationEvent;

        private Func<ViewerObject, bool, bool> _onRegistrationObjectCheck;

        /// <summary>
        /// The caller's check whether an object may take part in the registration; it is given the
        /// object and AllowClicksOnAllVisibleObjects.
        /// </summary>
        public void SetOnRegistrationObjectCheckEvent(Func<ViewerObject, bool, bool> check)
        {
            _onRegistrationObjectCheck = check;
            HandleAdditionalFloatingParts();
        }

        /// <summary>
        /// The additional floating parts selected in the list; they move together with the moving parts.
        /// </summary>
        public List<ViewerObject> GetSelectedAdditionalFloatingParts()
        {
            return lstAdditionalFloatingParts.SelectedItems.OfType<ViewerObject>().ToList();
        }

        /// <summary>
        /// Fills the list with PossibleAdditionalFloatingPartsToSelect (those the caller's check lets
        /// through), keeping the selection of parts still offered.
        /// </summary>
        public void HandleAdditionalFloatingParts()
        {
            var selected = GetSelectedAdditionalFloatingParts();
            var parts = PossibleAdditionalFloatingPartsToSelect;
            if (_onRegistrationObjectCheck != null)
                parts = parts.Where(v => _onRegistrationObjectCheck(v, AllowClicksOnAllVisibleObjects)).ToList();
            lstAdditionalFloatingParts.ItemsSource = parts;
            SelectAdditionalFloatingParts(selected);
        }

        /// <summary>
        /// Selects the given parts in the list of additional floating parts; parts not offered are skipped.
        /// </summary>
        public void SelectAdditionalFloatingParts(List<ViewerObject> parts)
        {
            lstAdditionalFloatingParts.SelectedItems.Clear();
            foreach (var part in parts)
            {
                if (lstAdditionalFloatingParts.Items.Contains(part))
                    lstAdditionalFloatingParts.SelectedItems.Add(part);
            }
        }

        /// <summary>
        /// The parts that are moved: the From parts of all pairs, then (unless
        /// DoNotAddRestrictFromClicksToThisPartsToMovedParts) RestrictFromClicksToThisParts, each once.
        /// </summary>
        public List<ViewerObject> MovingPartsThatWereClickedOn
        {
            get
            {
                var parts = m_PointAssociations.Values.Where(p => p.From != null && p.From.obj != null).Select(p => p.From.obj).ToList();
                if (!DoNotAddRestrictFromClicksToThisPartsToMovedParts && RestrictFromClicksToThisParts != null)
                    parts.AddRange(RestrictFromClicksToThisParts);
                return parts.Distinct().ToList();
            }
        }

        /// <summary>
        /// The parts the moved parts are registered onto: the To parts of all pairs, each once.
        /// </summary>
        public List<ViewerObject> StaticPartsThatWereClickedOn
        {
            get
            {
                return m_PointAssociations.Values.Where(p => p.To != null && p.To.obj != null).Select(p => p.To.obj).Distinct().ToList();
            }
        }

        /// <summary>
        /// Articulator parts without triangles of their own (the ones with triangles are counted as
        /// meshes already) are candidates while visible.
        /// </summary>
        private bool ShouldConsiderArticulatorPart(ViewerObject v)
        {
            return v is ArticulatorPartObject && v.Visible && v.TriangleCount == 0;
        }

        /// <summary>
        /// Child objects move with their parent, so they are never picked on their own.
        /// </summary>
        protected void FilterOutChildrenObjects(List<ViewerObject> lst)
        {
            if (lst == null)
                return;
            lst.RemoveAll(v => v.ChildObjectParent != null);
        }

        /// <summary>
        /// With FloatingPartsRemoveImportedMargin, imported margin lines are removed from lst.
        /// </summary>
        protected void FilterOutImportedMarginsIfNecessary(List<ViewerObject> lst)
        {
            if (lst == null || !FloatingPartsRemoveImportedMargin)
                return;
            lst.RemoveAll(v => v is ToothPart tp && (tp.PartType == ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerAll
                || tp.PartType == ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerLower
                || tp.PartType == ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerOfTooth
                || tp.PartType == ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerUpper));
        }

        /// <summary>
        /// Without keepAlreadyUsedObjects, the parts already in a point pair (moved or fixed) are left
        /// out; the caller's OnFilterAdditionalFloatingPartsFunc then filters the rest. Returns a new list.
        /// </summary>
        protected List<ViewerObject> FilterAccordingAlreadyUsedObjects(List<ViewerObject> lst, bool keepAlreadyUsedObjects)
        {
            var result = new List<ViewerObject>(lst ?? new List<ViewerObject>());
            if (!keepAlreadyUsedObjects)
            {
                var used = MovingPartsThatWereClickedOn;
                used.AddRange(StaticPartsThatWereClickedOn);
                result.RemoveAll(v => used.Contains(v));
            }
            if (OnFilterAdditionalFloatingPartsFunc != null)
                result = OnFilterAdditionalFloatingPartsFunc(result) ?? new List<ViewerObject>();
            return result;
        }

        /// <summary>
        /// Whether v is a tooth part the registration may move: visible and not empty. Reconstructions
        /// (crowns and roots) count only while reconstructions on the jaws are considered
        /// (IsConsiderReconstructionsOnLowerUpper); with includeHidden, hidden parts count as well.
        /// </summary>
        private bool isScandataMovementRestrictedDueToReconstructions(ViewerObject v, bool includeHidden)
        {
            var tp = v as ToothPart;
            if (tp == null || tp.IsDisposedViewerObject || tp.VertexCount == 0)
                return false;
            if (!includeHidden && !tp.Visible)
                return false;
            if (tp.PartType == ToothPartType.Crown || tp.PartType == ToothPartType.Root)
                return IsConsiderReconstructionsOnLowerUpper;
            return true;
        }

        /// <summary>
        /// Makes every visible, non-empty object a mouse collider and keeps the state it had, so that
        /// Dispose can put it back.
        /// </summary>
        protected virtual void StoreMouseColliders()
        {
            if (Scene == null)
                return;
            foreach (var v in Scene.ViewerObjects)
            {
                if (v.Visible && v.VertexCount != 0 && v.IsMouseCollider != MouseColliderState.Enabled && !_MouseColliderDic.ContainsKey(v))
                {
                    _MouseColliderDic[v] = v.IsMouseCollider;
                    v.IsMouseCollider = MouseColliderState.Enabled;
                }
            }
        }

        private void RestoreMouseColliders()
        {
            foreach (var entry in _MouseColliderDic)
                entry.Key.IsMouseCollider = entry.Value;
            _MouseColliderDic.Clear();
        }

        /// <summary>
        /// Runs one of the caller's long operations with a fresh token: the tool is disabled meanwhile
        /// and OnAsyncIsRunningEvent tells start and end. The token is disposed (running the caller's
        /// OnDisposeCommand) when the operation has ended, also on an exception.
        /// </summary>
        private async Task<bool> RunLongTermOperation(Func<LongTermOperationToken, Task<bool>> operation)
        {
            IsEnabled = false;
            OnAsyncIsRunningEvent?.Invoke(this, true);
            try
            {
                using (var token = new LongTermOperationToken())
                    return await operation(token);
            }
            finally
            {
                IsEnabled = true;
                OnAsyncIsRunningEvent?.Invoke(this, false);
            }
        }

        /// <summary>
        /// Clears the point pairs; with resetMoveMatrix, the move of the last registration is
        /// forgotten as well.
        /// </summary>
        public void Clear(bool resetMoveMatrix)
        {
            ClearPointAssociations();
            if (resetMoveMatrix)
                CurrentMoveMatrix = Matrix4.Identity;
        }

        /// <summary>
        /// Removes all point pairs and their markers; the next pick is a From point again.
        /// </summary>
        private void ClearPointAssociations()
        {
            foreach (var association in m_PointAssociations.Values)
                association.ClearMarkers();
            m_PointAssociations.Clear();
            RegisterFromMode = true;
        }

        /// <summary>
        /// Clears the point pairs; the caller's OnClearFunc then resets what it did.
        /// </summary>
        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            ClearPointAssociations();
            if (OnClearFunc != null)
                _ = RunLongTermOperation(token => Task.FromResult(OnClearFunc(token)));
        }

        /// <summary>
        /// Undoes the last registration through the caller's OnUndoFunc.
        /// </summary>
        private void buttonUndo_Click(object sender, RoutedEventArgs e)
        {
            if (OnUndoFunc != null)
            {
                _ = RunLongTermOperation(token => Task.FromResult(OnUndoFunc(token)));
                CurrentMoveMatrix = Matrix4.Identity;
            }
        }

        /// <summary>
        /// Registers the moving parts by the point pairs: PreRegistrationEvent, the caller's
        /// OnStartClickFunc, then OnRegistrationEvent. Without a pair it runs only when
        /// AllowStartButtonWithNoPointsForCenterPointRegistration.
        /// </summary>
        private async void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            if (m_PointAssociations.Count == 0 && !AllowStartButtonWithNoPointsForCenterPointRegistration)
                return;
            var movingParts = MovingPartsThatWereClickedOn;
            movingParts.AddRange(GetSelectedAdditionalFloatingParts().Where(v => !movingParts.Contains(v)));
            PreRegistrationEvent?.Invoke(this, movingParts);
            bool registered = true;
            if (OnStartClickFunc != null)
                registered = await RunLongTermOperation(OnStartClickFunc);
            if (registered)
                OnRegistrationEvent?.Invoke(this, movingParts);
        }

        /// <summary>
        /// Refines the registration by a best fit of the moving parts onto the fixed parts, through the
        /// caller's OnBestFitFunc, between PreRegistrationEvent and OnRegistrationEvent.
        /// </summary>
        private async void buttonBestFit_Click(object sender, RoutedEventArgs e)
        {
            var movingParts = MovingPartsThatWereClickedOn;
            movingParts.AddRange(GetSelectedAdditionalFloatingParts().Where(v => !movingParts.Contains(v)));
            if (movingParts.Count == 0)
                return;
            PreRegistrationEvent?.Invoke(this, movingParts);
            bool registered = true;
            if (OnBestFitFunc != null)
                registered = await RunLongTermOperation(OnBestFitFunc);
            if (registered)
                OnRegistrationEvent?.Invoke(this, movingParts);
        }

        /// <summary>
        /// Puts the mouse colliders back, closes the brush and tells the caller through
        /// OnDisposeBrushToolCommand and OnDisposeControlCommand.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearPointAssociations();
                RestoreMouseColliders();
                if (m_Registration3DToolBrush != null)
                {
                    m_Registration3DToolBrush.Dispose();
                    m_Registration3DToolBrush = null;
                    OnDisposeBrushToolCommand?.Execute(this);
                }
                m_Registration3DToolBrushWindow?.Close();
                m_Registration3DToolBrushWindow = null;
                OnDisposeControlCommand?.Execute(this);
            }
            base.Dispose(disposing);
        }

        #endregion

        #region IUndoRedo implementation

        /// <summary>
        /// Undo is only honoured while the tool and the undo button are both visible and enabled.
        /// The handler is called with null sender and args.
        /// </summary>
        bool IUndoRedo.Undo()
        {
            if (IsVisible && IsEnabled && this.buttonUndo.IsVisible && this.buttonUndo.IsEnabled)
            {
                buttonUndo_Click(null, null);
                return true;
            }

            return false;
        }

        // Dieses Tool hat keinen Redo-Knopf
        bool IUndoRedo.Redo()
        {
            return false;
        }


        /// <summary>
        /// Boolean true returns the enter command, and false or any non-bool returns the leave
        /// command. Senders outside lstAdditionalFloatingParts get null.
        /// </summary>
        ICommand IMouseOverHandler.ProvideHandlingCommand(object sender, object parameter)
        {
            var lst = lstAdditionalFloatingParts;
            if (lst != null)
            {
                if (lst.IsAncestorOf(sender as DependencyObject))
                {
                    if (parameter is bool && (bool)parameter)
                        return _ListBoxItemMouseEnterCommand;
                    else
                        return _ListBoxItemMouseLeaveCommand;
                }
            }
            return null;
        }

        #endregion



        /// <summary>
        /// Null or disposed objects are always refused. Articulator parts are refused only in
        /// RegisterFromMode.
        /// </summary>
        public override bool NeverAllowClicksToThisObject(ViewerObject obj)
        {
            if (obj == null || obj.IsDisposedViewerObject)
                return true;

            if (obj is DentalProcessors.ArticulatorPartObject && RegisterFromMode)
            {
                return true;
            }

            return base.NeverAllowClicksToThisObject(obj);
        }

        /// <summary>
        /// Iterates a copy because removing from lst during its own foreach would throw. Every
        /// ArticulatorPartObject is removed, duplicates included.
        /// </summary>
        protected void FilterOutArticulatorParts(List<ViewerObject> lst)
        {
            if (lst == null || lst.Count == 0)
                return;

            foreach (var item in new List<ViewerObject>(lst))
            {
                if (item is ArticulatorPartObject)
                    lst.Remove(item);
            }
        }
        /// <summary>
        /// Classes inheriting Registration3DTool can set this to false.
        /// </summary>
        public bool DisablePopupIncludeAllOtherVisibleObjects
        {
            // True hides the popup and false shows it. There is no getter.
            set
            {
                popupIncludeAllOtherVisibleObjects.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

 

        #region Public Methods

        public void ResetMovingPartsOnRegistration(Dictionary<ViewerObject, ViewerObject> secondaryToMainSceneMapping)
        {
            if (secondaryToMainSceneMapping == null || secondaryToMainSceneMapping.Count == 0)
                return;

            // Iterates a sorted copy so entries of m_PointAssociations can be replaced inside the
            // loop without altering the collection being enumerated. Keys are visited in ascending
            // order.
            foreach (KeyValuePair<int, PointAssociation> item in new SortedDictionary<int, PointAssociation>(m_PointAssociations))
            {
                if (item.Value.From != null && item.Value.From.obj != null && secondaryToMainSceneMapping.ContainsKey(item.Value.From.obj))
                {
                    // The old association is replaced in the next line, so its markers are cleared
                    // first.
                    item.Value.ClearMarkers();
                    // Keeps the key and Index. From is rebuilt on the mapped main-scene object,
                    // and To is rebuilt on its own object from the vertex at To.VertexID.
                    m_PointAssociations[item.Key] = new PointAssociation(new ObjectPartInfo(item.Value.From, secondaryToMainSceneMapping[item.Value.From.obj], true), new ObjectPartInfo(item.Value.To.obj, item.Value.To.obj.GetVertexAt(item.Value.To.VertexID)), item.Value.Index, ColorFrom, ColorTo);
                }
            }

            if (m_Registration3DToolBrush != null)
            {
                // The brush is refreshed with the moving parts only. Static parts are appended
                // afterwards so that ModifiedParts holds both.
                var l = new List<object>(MovingPartsThatWereClickedOn);
                m_Registration3DToolBrush.RefreshMeshForDrawingAndInitializeBrush(Scene, l);
                l.AddRange(StaticPartsThatWereClickedOn);
                m_Registration3DToolBrush.ModifiedParts = l;
            }
        }

        /// <summary>
        /// Every mapping entry gets CopyDeformationsWeights, even entries with no association. Only
        /// associations whose From object is a ToothPart equal to a mapped value are rebuilt on the
        /// key. Unlike ResetMovingPartsOnRegistration, To is kept as it is.
        /// </summary>
        public void ResetMovingPartsOnUndo(Dictionary<ViewerObject, ViewerObject> secondaryToMainSceneMapping)
        {
            if (secondaryToMainSceneMapping == null || secondaryToMainSceneMapping.Count == 0)
                return;

            // Either scene missing returns before any deformation weights are copied.
            if (SecondaryScene == null || Scene == null)
                return;
            var registrationMesh = new List<ViewerObject>();

            // The copy is taken once, before the outer loop. Associations replaced for one key are
            // still matched by their old From object when later keys are checked.
            SortedDictionary<int, PointAssociation> pointsAssociatedCopy = new SortedDictionary<int, PointAssociation>(m_PointAssociations);
            foreach (var key in secondaryToMainSceneMapping.Keys)
            {
                DentalBaseDotNet.Registration3DVertexPerfomanceFunctions.CopyDeformationsWeights(secondaryToMainSceneMapping[key], key);
                foreach (KeyValuePair<int, PointAssociation> item in pointsAssociatedCopy)
                {
                    if (item.Value.From != null && item.Value.From.obj != null && item.Value.From.obj is ToothPart && secondaryToMainSceneMapping[key] == item.Value.From.obj)
                    {
                        item.Value.ClearMarkers();
                        m_PointAssociations[item.Key] = new PointAssociation(new ObjectPartInfo(item.Value.From, key, true), item.Value.To, item.Value.Index, ColorFrom, ColorTo);
                        if (!registrationMesh.Contains(key))
                        {
                            registrationMesh.Add(key);
                        }
                    }
                }
            }

            if (m_Registration3DToolBrush != null)
            {
                var l = new List<object>(MovingPartsThatWereClickedOn);
                // The brush is rebuilt against SecondaryScene here, whereas
                // ResetMovingPartsOnRegistration rebuilds it against Scene.
                m_Registration3DToolBrush.RefreshMeshForDrawingAndInitializeBrush(SecondaryScene, l);
                l.AddRange(StaticPartsThatWereClickedOn);
                m_Registration3DToolBrush.ModifiedParts = l;
            }
        }

        /// <summary>
        /// Only the From side of each association is checked. A null or empty list, or a null
        /// dictionary, gives false.
        /// </summary>
        public bool IsAnyMeshRegestredAsMovingPart(List<ViewerObject> lst)
        {
            if (lst == null || lst.Count < 1)
                return false;

            if (m_PointAssociations == null)
                return false;

            foreach (var po in m_PointAssociations.Values)
            {
                if (po.From != null && lst.Contains(po.From.obj))
                    return true;
            }
            return false;
        }


        #endregion


        #region IRegistration3DTool


        public bool IsSolverenViewer3DMode { get; set; }

        public bool AllowRegistration3DToolAllowManualAlignment { get; set; }

        public bool RestoreMeshDeformationWeightsOnBrushCreation { get; set; }
        /// <summary>
        /// Both the application setting and this instance's flag must be true.
        /// </summary>
        public bool Registration3DToolAllowManualAlignment
        {
            get
            {
                return Config.ApplicationSettings.Registration3DToolAllowManualAlignment && AllowRegistration3DToolAllowManualAlignment;
            }
        }

        public bool CompareMeshTesting
        {
            get
            {
                return Config.ApplicationSettings.CompareMeshTesting;
            }
        }
        public List<ViewerObject> PartsForManualRegistrationSpecialCaseForAddRemove { get; set; } = new List<ViewerObject>();
        /// <summary>
        /// Precedence is the special-case list, then RestrictFromClicksToThisParts, then every
        /// scene object with triangles plus considered articulator parts. Objects owned by the
        /// rotation control are removed from the last case. With manual alignment off or no scene,
        /// the result is an empty list.
        /// </summary>
        public List<ViewerObject> PartsForManualRegistration
        {
            get
            {
                if (!Registration3DToolAllowManualAlignment || Scene == null)
                {
                    return new List<ViewerObject>();
                }

                List<ViewerObject> parts = null;

                if (PartsForManualRegistrationSpecialCaseForAddRemove != null && PartsForManualRegistrationSpecialCaseForAddRemove.Count > 0)
                {
                    parts = PartsForManualRegistrationSpecialCaseForAddRemove;
                }
                else if (RestrictFromClicksToThisParts != null && RestrictFromClicksToThisParts.Count > 0)
                {
                    parts = RestrictFromClicksToThisParts;
                }
                else
                {
                    // Objects with no triangles, such as point-only data, are never candidates in
                    // this branch.
                    parts = Scene.ViewerObjects.Where(v => v.TriangleCount > 0).ToList();
                    parts.AddRange(Scene.ViewerObjects.Where(v => ShouldConsiderArticulatorPart(v)).ToList());

                    if (_rotationControl != null) // remove parts dont do manual registration
                        _rotationControl.ViewerObjectsOwnedByRotationControl().ForEach(v => parts.Remove(v));
                }

                if (Config.ApplicationSettings.ImplantPlanningMode)
                {
                    parts = ImplantPlanningHelper.FilterOutViewerObjectsAllowedToBeMovedInImplantPlanningMode(parts);
                }
                // Covers the implant-planning filter yielding null, so callers always get a list.
                if (parts == null)
                    parts = new List<ViewerObject>();
                // When parts is one of the two stored lists and implant-planning mode did not
                // replace it, FilterOutArticulatorParts removes entries from that stored list
                // itself.
                FilterOutChildrenObjects(parts);
                FilterOutArticulatorParts(parts);

                return parts;
            }
        }

        public Func<LongTermOperationToken, Task<bool>> OnStartClickFunc { get; set; }

        public Func<LongTermOperationToken, Task<bool>> OnBestFitFunc { get; set; }

        public Func<LongTermOperationToken, bool> OnUndoFunc { get; set; }

        public Func<LongTermOperationToken, bool> OnClearFunc { get; set; }

        public Func<List<ViewerObject>, List<ViewerObject>> OnFilterAdditionalFloatingPartsFunc { get; set; }



        [field: NonSerialized]
        public event OnAsyncIsRunningChangedHandler OnAsyncIsRunningEvent;




        public System.Windows.Input.ICommand OnDisposeControlCommand { get; set; }
        public System.Windows.Input.ICommand OnDisposeBrushToolCommand { get; set; }
        public System.Windows.Input.ICommand OnCloseShowDistanceCommand { get; set; }

        public BrushSelectionUndoRedo BrushSelectionUndoRedo { get; set; }

        public bool IsCheckBoxScalingAllowed
        {
            get
            {
                return _IsCheckBoxScalingAllowed;
            }
            set
            {
                if (value != _IsCheckBoxScalingAllowed)
                {
                    _IsCheckBoxScalingAllowed = value;
                    RaisePropertyChanged("IsCheckBoxScalingAllowed");
                }
            }
        }

        private bool _Registration3DAllowToMoveAllVisibleObjects;
        /// <summary>
        /// False unless both application settings are on and at least one floating part can be
        /// selected. Each read rebuilds PossibleAdditionalFloatingPartsToSelect.
        /// </summary>
        public bool Registration3DAllowToMoveAllVisibleObjects
        {
            get
            {
                if (!Config.ApplicationSettings.Registration3DToolAllowFloatingPartsFeature)
                    return false;

                if (!Config.ApplicationSettings.Registration3DAllowToMoveAllVisibleObjects)
                    return false;

                return _Registration3DAllowToMoveAllVisibleObjects && PossibleAdditionalFloatingPartsToSelect.Count > 0;
            }
            set
            {
                // Compares with the stored flag, not with the effective value returned by the
                // getter.
                if (value != _Registration3DAllowToMoveAllVisibleObjects)
                {
                    _Registration3DAllowToMoveAllVisibleObjects = value;
                    RaisePropertyChanged("Registration3DAllowToMoveAllVisibleObjects");
                }
            }
        }

        public bool IsOkCancelButtonVisible { get; set; } = true;

        public bool FreezeObjects { get; set; }

        public bool IsConsiderReconstructionsOnLowerUpperRequested { get; set; }

        private bool _IsConsiderReconstructionsOnLowerUpper;
        /// <summary>
        /// Clicking on all visible objects always forces this to false. Otherwise both the
        /// requested flag and the user flag must be set.
        /// </summary>
        public bool IsConsiderReconstructionsOnLowerUpper
        {
            get
            {
                if (AllowClicksOnAllVisibleObjects)
                    return false;

                return IsConsiderReconstructionsOnLowerUpperRequested && _IsConsiderReconstructionsOnLowerUpper;
            }
            set
            {
                if (_IsConsiderReconstructionsOnLowerUpper != value)
                {
                    _IsConsiderReconstructionsOnLowerUpper = value;
                    RaisePropertyChanged("IsConsiderReconstructionsOnLowerUpper");
                }
            }
        }

        /// <summary>
        /// Reads false while the application setting is off, whatever value was stored.
        /// </summary>
        public bool AllowClicksOnAllVisibleObjects
        {
            get
            {
                if (!Config.ApplicationSettings.Registration3DToolAllowClicksOnAllVisibleObjects)
                    return false;

                return _AllowClicksOnAllVisibleObjects;
            }
            set
            {
                // No equality check, so every assignment raises PropertyChanged.
                _AllowClicksOnAllVisibleObjects = value;
                RaisePropertyChanged("AllowClicksOnAllVisibleObjects");

            }
        }

        /// <summary>
        /// A checked brush checkbox always wins, then a non-null _IgnoreMouseClicks. The setter
        /// writes only the base value, which is not seen while _IgnoreMouseClicks has a value.
        /// </summary>
        public override bool IgnoreMouseClicks
        {
            get
            {
                if (checkBoxRegistration3DToolBrush.IsChecked.GetValueOrDefault(false))
                    return true;

                if (_IgnoreMouseClicks != null)
                    return _IgnoreMouseClicks.Value;

                return base.IgnoreMouseClicks;
            }
            set
            {
                base.IgnoreMouseClicks = value;
            }
        }

        private Window m_Registration3DToolBrushWindow;
        private Registration3DToolBrush m_Registration3DToolBrush;

        private bool checkBoxShowDeviationIsCheckedBackup;
        private bool checkBoxShowDeviationIsEnabledBackup;
        private Dictionary<ViewerObject, Matrix4> _transformedAdditionalFloatingParts;
        private List<Tuple<ViewerObject, int, TextureMaterialMode>> _textureMaterialModeBackup;
        private List<ArrowObject> m_arrows;


        #endregion

        #region Custom dependency Properties


        public double Registration3DToolTabWidth
        {
            get { return (double)GetValue(Registration3DToolTabWidthProperty); }
            set { SetValue(Registration3DToolTabWidthProperty, value); }
        }

        public bool RegistationBestFitShowAdvancedParameters
        {
            get
            {
                return _RegistationBestFitShowAdvancedParameters;
            }
            set
            {
                if (_RegistationBestFitShowAdvancedParameters != value)
                {
                    _RegistationBestFitShowAdvancedParameters = value;
                    RaisePropertyChanged("RegistationBestFitShowAdvancedParameters");
                }
            }
        }
        #endregion

        #region False Color distance calculation

        private bool _FalseColorBarEnabledOptionalWithKeys;

        private bool _FalseColorBarEnabled;

        private int _FalseColorTextureID;

        private DispatcherTimer _updateFalseColorTimer;

        private bool showBadAreasBackup;

        #endregion

        #region Dicom Helper Data

        private Matrix4 _oldMatrixOfDicomObject;

        private bool _isDicomObjectAlreadyAttached;

        private const int YES_TRANSFORM = 0;

        private const int NO_DO_NOT_TRANSFORM = 1;
        #endregion
        #region Remote Desktop Controller and Additional Parts

        private bool _SelectFloatingPartByClick;

        #endregion

        #region UI Callbacks

        /// <summary>
        /// Also true when any crown or root part has IsUpper or IsLower unset, since its jaw cannot
        /// be ruled out.
        /// </summary>
        private bool HasPartsInBothJaws
        {
            get
            {
                if (Scene == null)
                    return false;

                bool hasLower, hasUpper;
                if (SetHasLowerOrUpper(out hasLower, out hasUpper, Scene))
                    return true;

                return hasLower && hasUpper;
            }
        }

        /// <summary>
        /// Returns true on the first non-disposed, non-empty crown or root with an unknown jaw. The
        /// out flags then reflect only the parts scanned before it. Other part types never set
        /// either flag.
        /// </summary>
        private bool SetHasLowerOrUpper(out bool hasLower, out bool hasUpper, Scene scene)
        {
            hasLower = false;
            hasUpper = false;
            foreach (var vo in scene.ViewerObjects)
            {
                var tp = vo as ToothPart;
                if (tp != null)
                {
                    if (!tp.IsDisposedViewerObject && tp.VertexCount != 0)
                    {

                        if (tp.PartType == ToothPartType.Crown || tp.PartType == ToothPartType.Root)
                        {
                            if (!tp.IsUpper.HasValue || !tp.IsLower.HasValue)
                            {
                                return true;
                            }
                            else
                            {
                                if (tp.IsUpper.GetValueOrDefault(false))
                                {
                                    hasUpper = true;
                                }
                                if (tp.IsLower.GetValueOrDefault(false))
                                {
                                    hasLower = true;
                                }

                            }
                        }
                    }
                }
            }

            return false;
        }

        private bool _manualAlignmentActive;
        #endregion

        #region Public Member

        /// <summary>
        /// Reads from SecondaryScene when
        /// UseSecondarySceneInseadOfMainScenrForAdditionalFloatingParts is set. A null scene gives
        /// an empty list.
        /// </summary>
        public virtual List<ViewerObject> PossibleAdditionalFloatingPartsToSelect
        {
            get
            {

                Scene scene = UseSecondarySceneInseadOfMainScenrForAdditionalFloatingParts ? SecondaryScene : Scene;
                if (scene == null)
                    return new List<ViewerObject>();

                List<ToothPart> lst;
                List<ViewerObject> lstvv;


                if (AllowClicksOnAllVisibleObjects)
                {
                    var rotObjects = _rotationControl != null ? _rotationControl.ViewerObjectsOwnedByRotationControl() : new List<ViewerObject>();
                    // In all-visible mode, any visible object with both vertices and points
                    // qualifies, except those owned by the rotation control.
                    var lstvvv = scene.ViewerObjects.Where(v => v.Visible && v.VertexCount != 0 && v.PointCount != 0 && !rotObjects.Contains(v)).ToList();
                    FilterOutChildrenObjects(lstvvv);
                    FilterOutImportedMarginsIfNecessary(lstvvv);
                    return FilterAccordingAlreadyUsedObjects(ImplantPlanningHelper.FilterOutViewerObjectsAllowedToBeMovedInImplantPlanningMode(lstvvv), false);
                }

                lst = scene.ViewerObjects.Where(v => isScandataMovementRestrictedDueToReconstructions(v, false)).Where(v => v is ToothPart).Select(v => v as ToothPart).ToList();

                if (PartsForManualRegistrationSpecialCaseForAddRemove.Count > 0)
                {
                    // Replaces the filtered list entirely. Cast throws InvalidCastException if any
                    // entry is not a ToothPart. ToList makes a new list, so the sort below leaves
                    // the stored list untouched.
                    lst = PartsForManualRegistrationSpecialCaseForAddRemove.Cast<ToothPart>().ToList();
                }

                try
                {
                    // Parts with no sorted teeth use 1000 as their tooth number. If the comparison
                    // throws, the error is traced and the list is used in whatever order it is
                    // left.
                    lst.Sort((x, y) => ToothSorter.SortTeethAlongJawCompare(x.TeethSortedAlongJaw.Count > 0 ? x.TeethSortedAlongJaw[0].ToothNumber : 1000, y.TeethSortedAlongJaw.Count > 0 ? y.TeethSortedAlongJaw[0].ToothNumber : 1000));
                }
                catch (Exception e) 
                { 
                    Trace.WriteLine(e.Message); 
                }

                // Casting back to ToothPart throws if the filter returns any object that is not a
                // ToothPart.
                lstvv = FilterAccordingAlreadyUsedObjects(lst.Cast<ViewerObject>().ToList(), false).Cast<ToothPart>().ToList().Cast<ViewerObject>().ToList();
                FilterOutChildrenObjects(lstvv);
                FilterOutImportedMarginsIfNecessary(lstvv);

                return ImplantPlanningHelper.FilterOutViewerObjectsAllowedToBeMovedInImplantPlanningMode(lstvv);


            }
        }

        List<ViewerObject.IlluminationAcquiration> _illumns = new List<ViewerObject.IlluminationAcquiration>();


        #endregion



        #region Distance Calculation

        bool useNormalDistributedWeights = false;

        int typeofDistanceCalculation = 0;

        /// <summary>
        /// Goes through the clear button handler with null sender and args, so it runs the same
        /// path as a click.
        /// </summary>
        public void ClearAll()
        {
            this.buttonClear_Click(null, null);
        }

        double valueForMaxFalseColor;
        List<double> distancesList1 = new List<double>();

        List<double> distancesList2 = new List<double>();

        double _thresholdForInvestigation = 0.01;

        double _radiusNeighbourhood = 0.1;
        readonly string[] typeOfDistances = { "Point to point", "Point to Plane", "Point to Plane (Local weight)" };
        #endregion
    }
}
