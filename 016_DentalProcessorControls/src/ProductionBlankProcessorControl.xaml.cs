/*
 * Hosts the editing panel for a production blank processor, where material blocks from a block
 * library are assigned to production units. An entry is assigned by dropping it onto the 3D scene
 * or onto a unit's item in the list panel. Scene drops are resolved through the part under the
 * mouse cursor, which is mapped back to its production unit, and the chosen entry is passed to
 * UpdateBlank. Blank mesh changes trigger distance enforcement, rendering updates and support
 * nesting, and are deferred while the user is still interacting. Dispose undoes the subscriptions,
 * render effects and scene settings the control holds, and clears the processor last so the
 * handlers that check for a null processor return early afterwards.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using DentalProcessorControls.NestingControls;
using DentalProcessorControls.NestingControls.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    public partial class ProductionBlankProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Typed backing store for Processor; the setter casts, so assigning a processor of any
        /// other type throws an InvalidCastException.
        /// </summary>
        private ProductionBlankProcessor m_processor;
        public bool VisualizationOnlyMode;
        public bool VisualizationOnlyModeNeverChangeBlanksOrData;
        /// <summary>
        /// Scene AllowDrop value saved before this control changed it; Dispose restores it only
        /// when a value was recorded.
        /// </summary>
        private bool? sceneAllowDrop;
        /// <summary>
        /// Viewer transparency mode to put back in Dispose; null means nothing was saved.
        /// </summary>
        private TransparencyRenderMode? oldViewerTransparencyMode;
        private Nesting NestingTemp;
        private MaterialBlockLibrary MaterialBlockLibrary;
        private ObservableCollection<ProductionUnit> _ProductionUnits;
        /// <summary>
        /// Nesting per production unit; Dispose disposes each non-null value before dropping the
        /// map.
        /// </summary>
        private Dictionary<ProductionUnit, Nesting> _ProductionUnitNestings;
        protected bool? _VisualizePartsOutsideBlankForAllLastResult;
        private HashSet<ProductionUnit> _UpdateBlankIsCurrentlyUpdatingTheseUnits;
        private SetProductionBlankMaterialBlockLibraryView _NestingMaterialBlockLibraryView;
        private List<ToothPart> BlanksInConstructionInfoBeforeStart;
        /// <summary>
        /// Disposed and cleared in Dispose when set.
        /// </summary>
        private IDisposable m_DistanceToAntagonistDisabledLock;
        private CNCMachineSelector cncMachineSelector;
        public bool NeverInitProductionBlankProcessorLibrary;
        private bool forceResave;
        private int _ignoreVisibilityUpdates;
        private ProductionUnit dragStarted;
        private FrameworkElement dragedElement;
        private System.Windows.Point? _startPointListBoxDrag;
        private DentalToolWindow _sprueEditorWindow;
        private ISprueEditorModel _sprueEditorModel;
        private bool? _SupportPinEditModeLast;
        private bool _SupportPinEditMode;
        private ProductionUnit _SprueEditorCurrentProductionUnit;
        private ProductionUnit _DragLastSupportDockingPoinMarker_ProductionUnit;
        /// <summary>
        /// Support creation tasks keyed by unit; Dispose finishes them with cancellation before
        /// anything else is torn down, then drops the map.
        /// </summary>
        private Dictionary<ProductionUnit, Task> _createSupportTasksRunning;

        /// <summary>
        /// The processor is assigned before PrepareControlAction runs, so the preparation works on
        /// the newly attached processor.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            Processor = processor;
            PrepareControlAction();
        }

        public override IProcessor Processor
        {
            get { return m_processor; }
            set { m_processor = (ProductionBlankProcessor)value; }
        }

        public override string Title
        {
            get
            {
                // The abutment variant gets its own translated title; any other processor, or none
                // at all, uses the generic key.
                if (m_processor != null && m_processor is AbutmentProductionBlankProcessor)
                    return ConfigBase.Translation["DentalProcessors.AbutmentProductionBlankProcessor.Title"];
                return ConfigBase.Translation["DentalProcessors.ProductionBlankProcessor.Title"];
            }
        }

        /// <summary>
        /// Time of the last handled scene drag-over event; scene_DragOver uses it to handle at most
        /// one event per 100 ms.
        /// </summary>
        private DateTime scene_DragOver_last = DateTime.MinValue;
        private int iVisualizePartsOutsideBlankTexture = 2;

        private ProductionBlankProcessorEditInterfaceCoordinator editInterfaceCoordinator = new ProductionBlankProcessorEditInterfaceCoordinator();
        string MaterialBlockLibraryPrototypePath = DentalData.Config.ApplicationSettings.MaterialBlockLibraryDir + @"\.prototypes";
        private HashSet<ViewerObject> MyRenderEffectParts = new HashSet<ViewerObject>();
        private HashSet<ViewerObject> MyNestingReconstructionRendereffects = new HashSet<ViewerObject>();
        private HashSet<ViewerObject> MyPartsThatHaveTexturesForVisualizeOutside = new HashSet<ViewerObject>();
        /// <summary>
        /// Close time of the nesting library popup per placement target, written each time the
        /// popup closes.
        /// </summary>
        private Dictionary<FrameworkElement, DateTime> _popupCache = new Dictionary<FrameworkElement, DateTime>();

        /// <summary>
        /// Built once per control instance, with its own config service.
        /// </summary>
        internal ISprueEditorService SprueEditorService { get; } = new SprueEditorService(new SprueEditorConfigService());

        public ProductionBlankProcessorControl()
        {
            // Turns the nesting library off in the global application settings when the processor
            // library lacks nesting in CAD. The change affects every later reader of that setting,
            // not only this control.
            if (!DentalData.Config.ApplicationSettings.ProductionBlankProcessorNestingLibraryDisabled && !DentalProcessors.DentalProcessorDLL.NestingInCADSupported)
                DentalData.Config.ApplicationSettings.ProductionBlankProcessorNestingLibraryDisabled = true;

            InitializeComponent();

            panelNestingLibraryPopUp.Closed += PanelNestingLibraryPopUp_Closed;
        }

        private void PanelNestingLibraryPopUp_Closed(object sender, EventArgs e)
        {
            // The show-for-all button is enabled again once the popup is gone.
            showBlankLibraryForAllButton.IsEnabled = true;

            if (panelNestingLibraryPopUp.PlacementTarget is FrameworkElement fe)
            {
                _popupCache[fe] = DateTime.Now;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A null processor marks an already disposed control, because the finally block below
            // clears it; a second Dispose therefore does nothing.
            if (Processor == null)
                return;

            try
            {
                // Ensure all async generation tasks for support creation are finished before continuing dispose
                CreateSupportTasksRunningFinishAll(cancel: true);
                _createSupportTasksRunning = null;

                if (_ProductionUnits != null)
                {
                    // Units that still have a blank but whose parts are all disposed or detached
                    // from a tooth lose that blank, unless the control only visualizes. The
                    // selection is copied into a list before any deletion runs. Example: a unit
                    // whose only part has Tooth null qualifies, while one with any live attached
                    // part does not.
                    foreach (var pu in _ProductionUnits.Where(pu => pu.CurrentBlank != null && pu.All(p => p.IsDisposedViewerObject || p.Tooth == null)).ToList())
                    {
                        if (!VisualizationOnlyMode)
                            DeleteBlank(pu);
                    }
                    // Every unit, whether its blank was deleted or not, has its blank render
                    // effects removed.
                    foreach (var pu in _ProductionUnits)
                    {
                        RemoveBlankVisualizer(pu);
                    }
                }

                if (_ProductionUnitNestings != null)
                {
                    foreach (Nesting nesting in _ProductionUnitNestings.Values)
                    {
                        if (nesting != null)
                            nesting.Dispose();
                    }
                    _ProductionUnitNestings = null;
                }

                DisableVisualizePartsOutsideBlank(null);

                if (m_DistanceToAntagonistDisabledLock != null)
                {
                    m_DistanceToAntagonistDisabledLock.Dispose();
                    m_DistanceToAntagonistDisabledLock = null;
                }

                // Blank marker parts on all applicable teeth are detached and disposed.
                foreach (Tooth tooth in Processor.ApplicableTeeth)
                {
                    foreach (ToothPart part in tooth.GetAllPartsByType(ToothPartTypeCollection.ProductionBlankMarkerTypes))
                    {
                        part.RemovePart();
                        part.Dispose();
                    }
                }
                RenderEffectProvider.OnCustomRenderEffectHandler -= RenderEffectProviderCustomRenderEffectHandler;

                if (GetJaw() != null)
                    GetJaw().ToothColorChanged -= ProductionBlankProcessorControl_ToothColorsChanged;

                // Reconstruction render effects applied through nesting are removed in one call
                // over a snapshot of the set.
                if (MyNestingReconstructionRendereffects != null && MyNestingReconstructionRendereffects.Count > 0)
                    Nesting.RemoveRenderEffectsForViewerObjects(MyNestingReconstructionRendereffects.ToList(), null, null, 0d);

                if (NestingTemp != null)
                {
                    NestingTemp.Dispose();
                    NestingTemp = null;
                }
                RestoreTransparencyAndMouseColliderFlag();

                dragedElement = null;
                dragStarted = null;


                // The scene is read once and reused for both unsubscribe blocks below; a null
                // scene skips them.
                DentalData.Scene sceneFromViewer = GetScene();
                if (sceneFromViewer != null)
                {
                    sceneFromViewer.MouseMove -= scene_SupportPinEditMode_MouseMove;
                    sceneFromViewer.OnMouseDownObject -= scene_SupportPinEditMode_OnMouseDownObject;
                    sceneFromViewer.OnMouseMoveOverObject -= scene_SupportPinEditMode_OnMouseMoveOverObject;
                    sceneFromViewer.SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically = false;
                    sceneFromViewer.GetContextMenuStripContent -= Viewer_GetContextMenuStripContent;
                    sceneFromViewer.MouseUp -= scene_MouseUp;
                }
                if (oldViewerTransparencyMode != null && sceneFromViewer != null)
                    sceneFromViewer.TransparencyMode = oldViewerTransparencyMode.Value;

                // Blanks are hidden and unsubscribed, and every source part merged into them gets
                // its render effect reset and refreshed.
                foreach (ToothPart blank in Processor.GetAllPartsToModify(false))
                {
                    blank.OnMeshChanged -= blank_OnMeshChanged;
                    blank.Visible = false;
                    foreach (ToothPart tp in blank.MergedPartSourceToothParts)
                    {
                        tp.OnMeshChanged -= pRecoVisualization_OnMeshChanged;
                        tp.SetRenderEffect(null);
                        RenderEffectProvider.RefreshSollaDor(tp, true);
                    }
                }

                editInterfaceCoordinator.Cleanup(this);

                foreach (var pu in ProductionUnits)
                {
                    foreach (ToothPart part in pu)
                    {
                        part.OnMeshChanged -= pRecoVisualization_OnMeshChanged;
                        part.SetRenderEffect(null);
                        RenderEffectProvider.RefreshSollaDor(part, true);
                    }
                    // Blank, support and decoration parts that are not unit members themselves get
                    // the same reset; already disposed ones are skipped.
                    foreach (ToothPart part in pu.CurrentBlankAndSupportsAndDecorationsEtc)
                    {
                        if (!pu.Contains(part) && !part.IsDisposedViewerObject)
                        {
                            part.SetRenderEffect(null);
                            RenderEffectProvider.RefreshSollaDor(part, true);
                        }
                    }
                }
                if (sceneFromViewer != null)
                {
                    sceneFromViewer.DragEnter -= scene_DragOver;
                    sceneFromViewer.DragOver -= scene_DragOver;
                    sceneFromViewer.DragDrop -= scene_DragDrop;
                    // AllowDrop is put back only if its earlier value was saved.
                    if (sceneAllowDrop != null)
                        sceneFromViewer.AllowDrop = sceneAllowDrop.Value;
                }

                // These collections are dropped only after every step above that reads them;
                // RemoveBlankVisualizer checks for the null set afterwards.
                MyRenderEffectParts = null;
                MyNestingReconstructionRendereffects = null;
                MyPartsThatHaveTexturesForVisualizeOutside = null;
                BlanksInConstructionInfoBeforeStart = null;
                DisposeProductionUnits();
                _ProductionUnits = null;

                if (panelNestingLibraryPopUp != null)
                {
                    panelNestingLibraryPopUp.Closed -= PanelNestingLibraryPopUp_Closed;
                    panelNestingLibraryPopUp.PlacementTarget = null;
                    panelNestingLibraryPopUp.RestrictToThisWindow = null;
                    panelNestingLibraryPopUp.Tag = null;
                }
                panelMachineSlotAndHolderSelector?.Children?.Clear();

                panelNestingLibrary.Content = null;
                // The library view's handlers are detached before the view is disposed.
                if (_NestingMaterialBlockLibraryView != null)
                {
                    _NestingMaterialBlockLibraryView.OnLoadButton -= NestingMaterialBlockLibraryView_OnLoadButton;
                    _NestingMaterialBlockLibraryView.OnMaterialLibraryGridSelectionChanged -= NestingMaterialBlockLibraryView_OnMaterialLibraryGridSelectionChanged;
                    _NestingMaterialBlockLibraryView.Dispose();
                    _NestingMaterialBlockLibraryView.Tag = null;
                    _NestingMaterialBlockLibraryView = null;
                }

                _popupCache?.Clear();
                _UpdateBlankIsCurrentlyUpdatingTheseUnits = null;

                base.Dispose(disposing);
            }
            finally
            {
                // Runs even if a step above throws, so the control always ends up marked as
                // disposed.
                Processor = null;
            }
        }



        /// <summary>
        /// WinForms drag data is read in string format and handed on as an array; a payload that is
        /// not an array arrives as null.
        /// </summary>
        private NestingControls.SetProductionBlankMaterialBlockLibraryView.MaterialBlockLibraryEntryView MaterialBlockLibraryEntryFromDragEvents(System.Windows.Forms.DragEventArgs e) => MaterialBlockLibraryEntryFromDragEvents(e.Data.GetData(System.Windows.Forms.DataFormats.StringFormat) as Array);
        /// <summary>
        /// WPF counterpart that reads drag data by the string type and likewise passes it on as an
        /// array.
        /// </summary>
        private NestingControls.SetProductionBlankMaterialBlockLibraryView.MaterialBlockLibraryEntryView MaterialBlockLibraryEntryFromDragEvents(System.Windows.DragEventArgs e) => MaterialBlockLibraryEntryFromDragEvents(e.Data.GetData(typeof(string)) as Array);
        /// <summary>
        /// Resolves dragged data to a library entry view. It returns null when there is no
        /// processor or library, when nothing matches, or when any step throws, because exceptions
        /// are swallowed here.
        /// </summary>
        private NestingControls.SetProductionBlankMaterialBlockLibraryView.MaterialBlockLibraryEntryView MaterialBlockLibraryEntryFromDragEvents(Array a)
        {
            if (Processor == null || MaterialBlockLibrary == null)
                return null;

            try
            {
                // A prepared entry view held by the library view type takes precedence over the
                // dragged payload.
                var singleVM = NestingControls.SetProductionBlankMaterialBlockLibraryView.MaterialBlockLibraryEntryViewWithColorForUsageInDrop;
                if (singleVM != null)
                    return singleVM;

                List<string> dragFile = null;
                if (a != null && a.Length > 0)
                {
                    dragFile = new List<string>();
                    // Only the first non-empty string in the payload is kept, so dragFile holds at
                    // most one path. Example: {null, "", "a.blk", "b.blk"} yields just "a.blk".
                    foreach (var o in a)
                    {
                        if (o is string s && !string.IsNullOrEmpty(s))
                        {
                            dragFile.Add(s);
                            break;
                        }
                    }
                }

                if ((dragFile != null) && (dragFile.Count == 1))
                {
                    string filePath = dragFile[0];

                    //maybe it is already used at an entry
                    foreach (var o in ProductionUnits)
                    {
                        // Matching here uses the path exactly as dragged, before it is made
                        // absolute.
                        if (o.MaterialBlockLibraryEntryView != null && o.DragDropName == filePath)
                        {
                            return o.MaterialBlockLibraryEntryView;
                        }
                    }

                    // Relative paths are resolved against the process's current directory before
                    // the library lookup.
                    if (!Path.IsPathRooted(filePath))
                        filePath = Path.GetFullPath(filePath);

                    var e_ = MaterialBlockLibrary.FindEntryByFullPath(filePath);
                    if (e_ == null)
                        return null;

                    // Without the library view the entry cannot be turned into an entry view, so
                    // the drag resolves to null.
                    if (_NestingMaterialBlockLibraryView == null)
                        return null;

                    return _NestingMaterialBlockLibraryView.GetEntryView(e_);
                }
            }
            catch (Exception)
            {}

            return null;
        }

        /// <summary>
        /// Picks the part a drop applies to from the objects under the cursor, considering only
        /// visible parts with opacity of at least 0.1 that are attached to a tooth. A source part
        /// merged into a current blank wins at once. Otherwise the first current blank hit is used,
        /// and blank-type parts that are not current blanks are skipped.
        /// </summary>
        private ToothPart CurrentApplyPartUnderMouse
        {
            get
            {
                if (Processor == null || GetScene() == null)
                    return null;
                ToothPart ToothPartCandidateAfterBlank = null;
                List<ObjectPartInfo> objsUnderCursor = GetScene().ObjectsUnderCursor;
                if ((objsUnderCursor == null) || (objsUnderCursor.Count == 0))
                    ToothPartCandidateAfterBlank = null;
                else
                {
                    ToothPart ToothPartCandidateBlank = null;

                    foreach (var item in objsUnderCursor)
                    {
                        ToothPart toothPart = item.ViewerObject as ToothPart;
                        if (toothPart != null && toothPart.Tooth != null && toothPart.Visible && toothPart.Opacity >= 0.1)
                        {
                            if (ToothPartTypeCollection.ProductionBlankTypes.Contains(toothPart.PartType))
                            {
                                if (!CurrentBlanks.Contains(toothPart))
                                    continue;

                                if (ToothPartCandidateBlank == null)
                                    ToothPartCandidateBlank = toothPart;
                            }
                            else
                            {
                                // Example: the cursor hits blank B first and then crown C, which
                                // is merged into B; C is returned even though B comes first.
                                foreach (ToothPart blank in CurrentBlanks)
                                {
                                    if (blank.MergedPartSourceToothParts.Contains(toothPart))
                                    {
                                        ToothPartCandidateAfterBlank = toothPart;
                                        break;
                                    }
                                }
                            }

                            if (ToothPartCandidateAfterBlank != null)
                                break;
                        }
                    }

                    if (ToothPartCandidateBlank != null && ToothPartCandidateAfterBlank == null)
                        ToothPartCandidateAfterBlank = ToothPartCandidateBlank;


                    // Second pass: a merged part or reconstruction of an applicable tooth that
                    // belongs to some production unit.
                    if (ToothPartCandidateAfterBlank == null)
                    {
                        foreach (var item in objsUnderCursor)
                        {
                            ToothPart tp = item.ViewerObject as ToothPart;
                            if (tp != null && tp.Tooth != null && tp.Visible && tp.Opacity >= 0.1)
                            {
                                if (Processor.ApplicableTeeth.Contains(tp.Tooth))
                                {
                                    if (ToothPartTypeCollection.MergedParts.Contains(tp.PartType) || ToothPartTypeCollection.Reconstructions.Contains(tp.PartType))
                                    {
                                        if (ProductionUnits.Any(pu => pu.Any(p => p == tp)))
                                            return tp;
                                    }
                                }
                            }
                        }
                        // With exactly one unit, its first part is the fallback; this is reached
                        // only when something is under the cursor.
                        if (ProductionUnits.Count == 1)
                            return ProductionUnits[0][0];
                    }
                }
                return ToothPartCandidateAfterBlank;
            }
        }

        /// <summary>
        /// Maps the part under the cursor to the first unit, in list order, that contains it or
        /// uses it as its current blank.
        /// </summary>
        public ProductionUnit CurrentProductionUnitUnderMouseIn3DGUI
        {
            get
            {
                
                ToothPart part = CurrentApplyPartUnderMouse;
                if (part == null)
                    return null;
                foreach (ProductionUnit pu in ProductionUnits)
                {
                    if (pu.Contains(part))
                        return pu;
                    if (pu.CurrentBlank == part)
                        return pu;
                }

                return null;
            }
        }
        
        /// <summary>
        /// Finds the unit whose list item container is under the mouse. Units without a generated
        /// container are skipped, so a unit not realized in the list is never returned.
        /// </summary>
        public ProductionUnit CurrentProductionUnitUnderMouseIn2DGUI
        {
            get
            {
                if (productionUnitListBox != null && productionUnitListBox.IsMouseOver && productionUnitListBox != null && productionUnitListBox.ItemContainerGenerator != null)
                {
                    foreach (ProductionUnit pu in ProductionUnits)
                    {
                        var item = productionUnitListBox.ItemContainerGenerator.ContainerFromItem(pu);
                        if (item != null)
                        {
                            FrameworkElement element = item as FrameworkElement;
                            if (element != null && element.IsMouseOver)
                                return pu;
                        }
                    }
                }
                return null;
            }
        }
            

        #region ProductionUnit loading

        /// <summary>
        /// Sets the drop effect while something is dragged over the scene. The effect is Move when
        /// a library entry is over a part, Copy when it is over empty space, and None when the data
        /// is no library entry.
        /// </summary>
        private void scene_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (Processor == null | MaterialBlockLibrary == null)
                return;

            if (e == null)
                return;

            //only allow 10 per second, avoid some popup full spam of log
            if ((DateTime.Now - scene_DragOver_last).TotalMilliseconds < 100)
                return;
            // Events within 100 ms of the last handled one return before touching the effect.
            // Example: events at 0, 40 and 120 ms handle only the first and the third.
            scene_DragOver_last = DateTime.Now;
            
            if (MaterialBlockLibraryEntryFromDragEvents(e) != null)
            {
                GetScene().EnforceDrawNow();

                var part = CurrentApplyPartUnderMouse;
                System.Console.WriteLine("scene_DragOver on " + DentalBaseNatives.GetCurrentTimeValue().ToString() + " part=" + (part == null ? "null" : part.Name));

                if (part != null)
                    e.Effect = System.Windows.Forms.DragDropEffects.Move;
                else
                    e.Effect = System.Windows.Forms.DragDropEffects.Copy;
            }
            else
            {
                e.Effect = System.Windows.Forms.DragDropEffects.None;
            }
        }

        /// <summary>
        /// Applies the dropped entry to the first unit that does not already use it and that holds
        /// or belongs to the part under the cursor. With no part under the cursor, the first such
        /// unit takes it. Only one unit is updated per drop.
        /// </summary>
        private void scene_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (Processor == null | MaterialBlockLibrary == null)
                return;

            NestingControls.SetProductionBlankMaterialBlockLibraryView.MaterialBlockLibraryEntryView libraryEntryView = MaterialBlockLibraryEntryFromDragEvents(e);
            if (libraryEntryView != null)
            {
                GetScene().EnforceDrawNow();

                var part = CurrentApplyPartUnderMouse;
                e.Effect = System.Windows.Forms.DragDropEffects.None;
                //try finding the right block

                foreach (ProductionUnit pu in ProductionUnits)
                {
                    if (pu != null && pu.MaterialBlockLibraryEntryView != libraryEntryView)
                    {
                        // Example: U1 uses entry X and U2 uses entry Y, and X is dropped on empty
                        // space; U1 is skipped because it already uses X, and U2 is updated.
                        if ((part == null) || pu.Contains(part) || (pu[0].Tooth.IsPart(part)))
                        {
                            UpdateBlank(pu, libraryEntryView, true, true, false, null, true);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drop onto a unit's panel in the list. The target unit comes from the sender's
        /// DataContext and is updated only when its entry differs from the dropped one.
        /// </summary>
        private void DockPanel_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (Processor == null | MaterialBlockLibrary == null)
                return;

            NestingControls.SetProductionBlankMaterialBlockLibraryView.MaterialBlockLibraryEntryView libraryEntryView = MaterialBlockLibraryEntryFromDragEvents(e);
            if (libraryEntryView != null)
            {
                GetScene().EnforceDrawNow();

                ProductionUnit PreferredApplyToProductionUnit = (sender as FrameworkElement).DataContext as ProductionUnit;
                e.Effects = System.Windows.DragDropEffects.None;
                if (PreferredApplyToProductionUnit != null && PreferredApplyToProductionUnit.MaterialBlockLibraryEntryView != libraryEntryView)
                {
                    UpdateBlank(PreferredApplyToProductionUnit, libraryEntryView, true, true, false, null, true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Handles mesh changes of blanks; disposed objects and parts that are not of a blank type
        /// are ignored.
        /// </summary>
        private void blank_OnMeshChanged(ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged, bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
            if (Processor == null)
                return;

            ToothPart blank = objThatChanged as ToothPart;
            if (blank == null || blank.IsDisposedViewerObject)
                return;

            if (!ToothPartTypeCollection.ProductionBlankTypes.Contains(blank.PartType))
                return;

            // While the view is being moved, a freeform edit runs or any mouse button is held
            // down, the event is requested again later, so the work below waits until the
            // interaction ends.
            if (blank.Viewer.IsMouseViewIsActivated || blank.Viewer.IsFreeformingGoingOnRightNow(false) || System.Windows.Forms.Control.MouseButtons != System.Windows.Forms.MouseButtons.None)
            {
                sendLaterAgainPlease = true;
                return;
            }

            if (DentalData.Config.ApplicationSettings.ProductionBlankAllowedBlankDistanceEnforceAfterUserChanges)
                EnforceDistanceToBlank(blank, false, null, waitForDistanceToAntagonistToFinish: true);

            // Parts outside the blank are visualized when the global setting asks for it or the
            // blank carries a non-negative BlankVisualizePartsOutsideBlank value.
            if (DentalData.Config.ApplicationSettings.ProductionBlankVisualizeInvalidPlacementOnBlank || blank.GetMeshData_Int("BlankVisualizePartsOutsideBlank") >= 0)
            {
                using (new HourGlassHolder())
                {
                    UpdateBlankRendering(blank, false);
                    VisualizePartsOutsideBlank(blank);
                }
            }
            else
                UpdateBlankRendering(blank, false);

            var pu = GetProductionUnitForBlank(blank);
            // Support nesting is rebuilt during mesh changes only when the unit creates supports
            // and the setting allows updates during changes.
            if (pu != null && pu.ProductionBlankCreateSupport && DentalData.Config.ApplicationSettings.ProductionBlankCreateSupportUpdateDuringMeshChange)
            {
                using (new HourGlassHolder())
                {
                    UpdateProductionUnitNesting(GetProductionUnitForBlank(blank), true, true, false);
                }
            }
        }

        /// <summary>
        /// Removes a unit's nesting render effects. The blank is found through the first unit part
        /// attached to a tooth, using the unit's blank type; with no such part the effects are
        /// removed without a blank or material descriptor.
        /// </summary>
        public void RemoveBlankVisualizer(ProductionUnit pu)
        {
            ViewerObject blank = pu.Where(p => p.Tooth != null).Select(p => p.Tooth[pu.ProductionBlankType]).FirstOrDefault();
            Nesting.RemoveRenderEffectsForViewerObjects(pu.Cast<ViewerObject>().ToList(), blank, blank == null ? null : blank.GetMeshData_String("MaterialDescriptor"), double.NaN);
            // After Dispose has cleared the tracking set, only the render effects are removed.
            if (MyRenderEffectParts != null)
            {
                MyRenderEffectParts.Remove(blank);
                MyRenderEffectParts.RemoveWhere(t => ((IEnumerable<ViewerObject>)pu).Contains(t));
            }
        }
    }
}
