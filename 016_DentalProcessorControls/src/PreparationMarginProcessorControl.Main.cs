using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalServices;
using welnodor.Maintenance;

namespace DentalProcessorControls
{
    // The control's main part, which no file held: its state, constructor and the members its rests and subclasses call.
    public partial class PreparationMarginProcessorControl
    {
        // Remembered between uses of the control (the last tab, drawing tool and subgingiva choice, the auto-accept state).
        internal static bool? _autoAcceptImportedMargin;
        internal static bool _postponeVisibilityBackup;
        internal static bool? _PreparationMarginLastUsedDetector;
        internal static bool? _PreparationMarginLastUsedMagnetic;
        internal static bool? _PreparationMarginLastUsedSubgingiva;
        internal static bool _autoRejectImportedMargin;
        /// <summary>
        /// This count is static, so it accumulates over all uses of the control.
        /// </summary>
        internal static int _autoAcceptedCount;

        protected PreparationMarginProcessor dtj;
        protected PreparationMarginDetector detector;
        protected SplineCurveDrawingInterface m_DrawInterfaceFree;
        protected Scene m_Viewer;
        private ToothPart _markerPart;
        private ViewerObject m_AddPointSphereMarker;
        private CPlane m_ClipPlane;
        private bool? m_TriangleBackfaceCullingOld;
        private RenderMaterial RenderMaterialOrig;

        private UndoRedoControlInformation m_UndoRedoControlInformationForFreeDrawOpen;
        private UndoRedoControlInformation m_UndoRedoControlInformationForFreeDrawClosed;
        private UndoRedoControlInformation m_UndoRedoControlInformationForRepairObject;

        protected bool m_firstRun = true;
        protected bool m_AutoDetectWasUsed;
        protected bool m_isReattached;
        protected bool m_disposing;
        private bool m_clearedFreeDraw;
        private bool isPreparingControl;
        private bool _prepared;
        private bool _CurrentToothPrepared;
        private bool _RepairEditObjectInitializedAtLeastOnce;
        private bool _PartWasAlreadyRepairedScanOnPrepare;
        protected bool _GeneratedToothPartOrFreeDrawWasExistingBeforeInitialization;
        private bool _userHasToClickActionButtonToExecuteAnyAction;
        private bool? _forceSwitchTo3FingerMode;
        private bool _UserBreakOfAutoAccept;
        /// <summary>
        /// Starts true and is cleared once the user adds points.
        /// </summary>
        private bool _MarginAndTabUnchanged = true;
        /// <summary>
        /// Stays NaN until an axis has been captured.
        /// </summary>
        protected Vec3 _axisInsertionOnStart = Vec3.NaN;
        private bool? buttonFreedrawByFeatureLine_Disabled_by_SetDrawInterfacedClosedFromDrawInterfaceFree;

        // Moving a detector point: it is taken off on mouse down and added again where the button goes up.
        private bool _PointShouldBeReplaced;
        private bool _PointRemovedOnDown;
        private bool _detectorClickPointIgnoreNextLeftMouseUp;
        private System.Drawing.Point _LastClickedLocation2D;
        private Vec3 _LastClickedLocation3D;
        private Vec3? _pointSnapped;
        private Vec3 lastClick;

        private ScopedCounter _ImportedMarginFromAIHandlerRunning;
        private Task<bool> _InitCloudCrownGenerationTask;

        public PreparationMarginProcessorControl()
        {
            InitializeComponent();
        }

        public override IProcessor Processor
        {
            get => base.Processor;
            set
            {
                base.Processor = value;
                // dtj is null for any other processor type.
                dtj = value as PreparationMarginProcessor;
            }
        }

        // The repair and save code names the processor m_Processor.
        protected PreparationMarginProcessor m_Processor => dtj;

        /// <summary>The tooth worked on: the processor's, else its first applicable tooth.</summary>
        public virtual Tooth CurrentTooth
        {
            get
            {
                if (dtj == null || dtj.ApplicableTeeth == null || dtj.ApplicableTeeth.Count == 0)
                    return null;
                // Returns null without a processor or without applicable teeth.
                return dtj.CurrentTooth ?? dtj.ApplicableTeeth[0];
            }
        }

        /// <summary>The scan part the margin is detected and drawn on.</summary>
        protected ToothPart Part => CurrentTooth?[ToothPartType.MarginLines];

        /// <summary>The detected margin is the processor's.</summary>
        public MeshCurveObjectDotNet PreparationMargin
        {
            get => dtj?.m_PreparationMargin;
            set
            {
                if (dtj != null)
                    dtj.m_PreparationMargin = value;
            }
        }

        /// <summary>The closed drawn margin is the processor's, so it outlives the control.</summary>
        public SplineCurveDrawingInterface DrawInterfaceFreeClosed
        {
            get => dtj?.m_DrawInterfaceFreeClosed;
            set
            {
                if (dtj != null)
                    dtj.m_DrawInterfaceFreeClosed = value;
            }
        }

        /// <summary>The segmented part shown instead of Part while neighbours are hidden; a replaced marker is disposed.</summary>
        protected ToothPart MarkerPart
        {
            get => _markerPart;
            set
            {
                if (_markerPart == value)
                    return;
                // Part itself is never disposed through this setter, and assigning the current
                // marker again does nothing.
                if (_markerPart != null && _markerPart != Part)
                    _markerPart.Dispose();
                _markerPart = value;
            }
        }

        public virtual Vec3 PreparationMarginAxis
        {
            get => dtj == null ? Vec3.NaN : dtj.PreparationMarginAxis;
            set
            {
                if (dtj != null)
                    dtj.PreparationMarginAxis = value;
            }
        }

        protected virtual void PreparationMarginAxisSetToDefaultIfRequired(bool forceOverwrite = false)
        {
            // An existing axis is replaced only when forced or when it is NaN, infinite or zero.
            // The tooth's insertion axis comes first, then its occlusal segmentation axis. If both
            // are unusable the current value stays, so the axis may remain NaN.
            if (forceOverwrite || PreparationMarginAxis.isNaN_Or_Infinity || PreparationMarginAxis.isZeroVector)
            {
                // With no processor this yields NaN, which leads on to the tooth's own axis.
                Vec3 axis = dtj?.GetAxisInsertionForTooth(CurrentTooth) ?? Vec3.NaN;
                if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                    axis = CurrentTooth?.AxisOcclusalForSegmentation ?? Vec3.NaN;
                if (!axis.isNaN_Or_Infinity && !axis.isZeroVector)
                    PreparationMarginAxis = axis;
            }
        }

        private Vec3 GetPreparationMarginAxisAndUpdateIfNecessary()
        {
            PreparationMarginAxisSetToDefaultIfRequired(false);
            return PreparationMarginAxis;
        }

        public virtual bool HideNeighborsDisabledCompletly => false;
        public virtual bool HideNeighborsWillWorkPerfectlyDueToSegmentation => false;
        public virtual bool ClipPlanesByMouseAllowed => true;
        public virtual bool PeekThroughAllowed => false;
        public bool PeekThroughEnabled => PeekThroughAllowed && m_DrawInterfaceFree != null && MarkerPart != null;
        public virtual bool BackfaceCullingAllowed => true;
        public virtual bool IsMagneticPossible => Part != null;
        public virtual bool PreparationMarginShowAdjustLight => true;
        public virtual bool PreparationMarginShowInsertionDirectionButton => true;
        public bool IsEmergenceProfileDetection => dtj is EmergenceProfileProcessor;
        public bool PreparationMarginForecaseNextSegmentByFeatureLine => buttonFreedrawByFeatureLine.IsChecked == true;
        protected virtual string FoundLineMessage => ConfigBase.Translation["PreparationMarginProcessor.FoundLine"];
        protected virtual string MessageHint1 => ConfigBase.Translation["HintPreparationMarginDetection1"];
        protected virtual string MessageHint2 => ConfigBase.Translation["HintPreparationMarginDetection2"];
        public virtual string InitialStatusText => ConfigBase.Translation["PreparationMarginProcessor.needInput"];

        public bool FreeDrawActivated => btnCorrectDraw.IsChecked == true && buttonFreeDrawClosed.IsChecked != true;

        public bool FreeDrawClosedActivated
        {
            get => btnCorrectDraw.IsChecked == true && buttonFreeDrawClosed.IsChecked == true;
            set => buttonFreeDrawClosed.IsChecked = value;
        }

        /// <summary>
        /// A closed spline needs at least three points to enclose a margin.
        /// </summary>
        protected bool HasValidDrawnClosedInterface => DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.PointCount > 2;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each source is tested on its own, and points in any
        /// one of them are enough.
        /// </summary>
        protected bool HasSomeClickPoints => detector != null && detector.AddedVertices.Count > 0
            || m_DrawInterfaceFree != null && m_DrawInterfaceFree.PointCount > 0
            || DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.PointCount > 0;

        /// <summary>
        /// Starting needs an idle detector and at least one point the user added.
        /// </summary>
        protected bool ReadyToStart => detector != null && !detector.IsBusy && detector.AddedVertices.Count > 0;

        public bool? AutoDisposePreparationMargin { get; set; }

        public bool ClipViewEnabled { get; set; }

        public bool AutoNextAfterPrepare { get; set; }

        public bool WizardJustStarted { get; set; }

        public bool WizardCantGoBack { get; set; }

        public bool AutoBackAfterReattach { get; set; }

        protected bool BaseWasDisposed => m_disposing;

        public DentalProcessorControls.DentalCADWindow IDentalCADWindow => this.GetDentalCADWindow();

        /// <summary>
        /// Falls back to a factor of 1.0 when there is no scene.
        /// </summary>
        protected double ControlPointSizeFactor => GetScene()?.SuggestedControlPointSizeFactor ?? 1.0;

        /// <summary>The part before the repair tool changed it.</summary>
        protected ToothPart PartBeforeRepair => dtj?.PartBeforeRepair ?? Part;

        /// <summary>
        /// A positive value of this mesh data marks a repaired scan; a missing value counts as 0.
        /// </summary>
        protected bool PartIsRepairedScan => Part != null && Part.GetMeshData_Int("ROIByPreparationMarginProcessor").GetValueOrDefault(0) > 0;

        public virtual bool PreparationMarginUnderGingiva
        {
            // The getter reads the tooth's construction parameter, where a value above zero means
            // the subgingiva detector was used. The setter only remembers the choice for the next
            // use and raises the change, so it does not alter what the getter returns.
            get => CurrentTooth != null && CurrentTooth.GetConstructionParam(ConstructionParam.PreparationMarginSubgingivaDetectorUsed, false) > 0;
            set
            {
                _PreparationMarginLastUsedSubgingiva = value;
                RaisePropertyChanged(nameof(PreparationMarginUnderGingiva));
            }
        }

        public virtual bool GetSubgingivaAllowSwitchEnabled(bool ignoreCurrentGUIState)
        {
            return ignoreCurrentGUIState || btnDetect.IsChecked == true;
        }

        public bool SubgingivaAllowSwitchEnabled => GetSubgingivaAllowSwitchEnabled(false);

        public bool PreparationMarginRepairEnabled => dtj != null && dtj.m_RepairEditObject != null;

        public bool PreparationMarginRepairIsMeshEditMode => dtj?.m_RepairEditObject != null && dtj.m_RepairEditObject.isInMeshEditMode();

        public bool PreparationMarginRepairIsReady => dtj?.m_RepairEditObject != null && dtj.m_RepairEditObject.isReady();

        public bool RepairObjectSmoothGeometry { get; set; }

        // The cloud crown generation that a detected margin can trigger.
        public IProcessorControl CrownGenerationProcessorControl { get; set; }
        public List<Tooth> CrownGenerationTeethPossible { get; set; }
        public bool? CrownGenerationTeethOnlineProbeResult { get; set; }
        public List<CloudBackendCrownGenerationProcessorControl.CrownStyle> KnownStyles { get; set; }
        public string CurrentStyleText { get; set; }
        public CloudBackendCrownGenerationProcessorControl.CrownStyle SelectedStyleItem { get; set; }

        /// <summary>
        /// Whether the base accept state allows accepting: a detected margin, a closed drawing of more than two points or a
        /// ready repair. Subclasses add their own sources.
        /// </summary>
        protected virtual bool AcceptEnabledByOverloadedResult =>
            (PreparationMargin != null && PreparationMargin.PointCount > 2 && IsPreparationMarginAcceptable(PreparationMargin, false))
            || HasValidDrawnClosedInterface
            || PreparationMarginRepairIsReady;

        protected virtual void UpdateAcceptEnabled()
        {
            if (Processor == null)
                return;
            // Without a processor the accept state is left as it was.
            AcceptEnabled = AcceptEnabledByOverloadedResult;
        }

        protected virtual bool IsPreparationMarginAcceptable(MeshCurveObjectDotNet itf, bool showErrorMessage)
        {
            return itf != null;
        }

        protected virtual bool IsFreeDrawAcceptable(SplineCurveDrawingInterface itf, bool showErrorMessage)
        {
            return itf != null;
        }

        protected virtual void InitializeDrawInterfaceParameters(SplineCurveDrawingInterface DrawInterface, bool isClosedDrawInterface)
        {
            DrawInterface.ClosedSpline = isClosedDrawInterface;
        }

        protected virtual bool ShowToothNumbers(OBox3 box, bool unknownCenter)
        {
            if (!Config.ApplicationSettings.PreparationMarginProcessorShowToothNumbers || CurrentTooth == null)
                return false;
            ShowAxisProcessor.ShowToothNumbersInSameJaw(GetScene(), CurrentTooth.Jaw, CurrentTooth);
            return true;
        }

        protected virtual void HideNeighborParts(bool onOff)
        {
            if (CurrentTooth == null)
                return;
            foreach (ToothPart part in CurrentTooth.Jaw.AllParts)
            {
                // Only neighbouring parts are changed. The scan part, the marker and the tooth's
                // own parts keep their visibility.
                if (part == Part || part == MarkerPart || CurrentTooth.IsPart(part))
                    continue;
                if (onOff)
                {
                    // The visibility is saved before hiding, so unchecking can restore it.
                    SaveVisibilityFlag(part, false);
                    part.Visible = false;
                }
                else
                {
                    RestoreVisibilityFlag(part);
                }
            }
        }

        /// <summary>The margin step's own lighting of the scan; the lighting is the host's renderer, the control keeps the state.</summary>
        public virtual void SetPreparationMarginLighting(bool onOff)
        {
            PreparationMarginLightingOn = onOff;
            // Redraws at once so the lighting change shows immediately.
            GetScene()?.EnforceDrawNow();
        }

        public bool PreparationMarginLightingOn { get; private set; }

        // Detector ------------------------------------------------------------------------------------------------------

        /// <summary>Creates the detector on Part, once, and shows the first hint.</summary>
        protected void InitDetector()
        {
            // Creates the detector at most once, and never without Part.
            if (detector != null || Part == null)
                return;
            detector = new PreparationMarginDetector(Part, PreparationMarginAxis);
            detector.OnSearchCompleted += featureLineWorker_RunWorkerCompleted;
            detector.OnProgressChanged += Detector_OnProgressChanged;
            statusTextBlock.Text = InitialStatusText;
            Button_Status();
        }

        /// <summary>Disposes the detector and creates a new one.</summary>
        protected void ResetDetector()
        {
            // The old detector must be cleaned up first, because InitDetector returns early while
            // a detector exists.
            CleanupDetector(true);
            InitDetector();
        }

        /// <summary>Removes the detector point nearest to pos within range; true if one was removed.</summary>
        protected bool RemoveDetectorPoint(Vec3 pos, double range)
        {
            if (detector == null)
                return false;
            // The result is null when no point lies within range.
            return !detector.RemovePointByUser(pos, range, false).IsNull;
        }

        /// <summary>Removes the detector point under the cursor, if there is one.</summary>
        private void RemoveControlPointUnderCursor()
        {
            Scene scene = GetScene();
            if (detector == null || scene == null)
                return;
            // Uses the point on the current mouse ray nearest to the last 3D click.
            Vec3 pos = scene.MouseRay.GetNearestPoint(_LastClickedLocation3D);
            RemoveDetectorPoint(pos, GetRemovePointByUserDistanceRange(pos));
        }

        private void GetMarginDetectorMouseClickGuessParameters(out double maxError, out double refInnenwinkelDeg)
        {
            maxError = Config.ApplicationSettings.PreparationMarginDetectorMouseClickMaxError;
            refInnenwinkelDeg = Config.ApplicationSettings.PreparationMarginDetectorMouseClickReferenceAngleDeg;
        }

        private void StartDetectorASAP()
        {
            // Setting IsChecked to true while it is already true raises no Checked event, so in
            // that case the handler is called directly.
            if (startButton.IsChecked == true)
                StartButton_Checked(startButton, null);
            else
                startButton.IsChecked = true;
        }

        private void featureLineWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completion may arrive off the UI thread, so controls are touched only through
            // the dispatcher. Both buttons are unchecked whatever the result, and a result that is
            // not a curve (a cancelled search, for example) only refreshes the buttons.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                startButton.IsChecked = false;
                stopButton.IsChecked = false;
                if (e.Result is MeshCurveObjectDotNet found)
                {
                    PreparationMargin = found;
                    m_AutoDetectWasUsed = true;
                    _PreparationMarginLastUsedDetector = true;
                    statusTextBlock.Text = FoundLineMessage;
                    UpdateUIAfterPreprationMarginChange(PreparationMargin);
                }
                Button_Status();
            }));
        }

        private void Detector_OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The status text shows, for example, "please wait 42%" in the translated wording. It
            // is posted through the dispatcher for the same reason as the completion.
            Dispatcher.BeginInvoke(new Action(() => statusTextBlock.Text = ConfigBase.Translation["pleaseWait"] + " " + e.ProgressPercentage + "%"));
        }

        // State of the buttons and the view after a change ---------------------------------------------------------------

        /// <summary>Enables the buttons for the current detector, drawing and repair state.</summary>
        protected void Button_Status()
        {
            bool busy = detector != null && detector.IsBusy;
            // Start is enabled only when idle and ready, and Stop only while a search runs.
            startButton.IsEnabled = !busy && ReadyToStart;
            stopButton.IsEnabled = busy;
            clearButton.IsEnabled = !busy && (HasSomeClickPoints || PreparationMargin != null);
            clearButtonFree.IsEnabled = HasSomeClickPoints;
            btnRepair.IsEnabled = PreparationMarginRepairEnabled;
            UpdateAcceptEnabled();
        }

        protected void UpdateUIAfterPreprationMarginChange(List<Vertex> addedVertices)
        {
            // Only a non-empty list marks the margin as changed. Nothing here sets the flag back
            // to unchanged.
            if (addedVertices != null && addedVertices.Count > 0)
                _MarginAndTabUnchanged = false;
            Button_Status();
            GetScene()?.EnforceDrawNow();
        }

        protected void UpdateUIAfterPreprationMarginChange(ViewerObject marginOrDrawing)
        {
            if (marginOrDrawing != null)
                marginOrDrawing.Visible = true;
            UpdateAcceptDrawingChangeVisibility();
            Button_Status();
            GetScene()?.EnforceDrawNow();
        }

        private void UpdateAcceptDrawingChangeVisibility()
        {
            if (m_DrawInterfaceFree != null)
                m_DrawInterfaceFree.Visible = FreeDrawActivated;
            if (DrawInterfaceFreeClosed != null)
                DrawInterfaceFreeClosed.Visible = btnCorrectDraw.IsChecked == true || PreparationMargin == null;
        }

        /// <summary>Disposes the open and, if asked, the closed drawing and the repair spline.</summary>
        protected void DestroyDrawInterfaces(bool destroyClosed, bool destroyOpen, bool destroyRepair)
        {
            if (destroyOpen && m_DrawInterfaceFree != null)
            {
                // The drawing is removed from the undo history before it is disposed, so undo
                // never reaches a disposed object.
                m_UndoRedoControlInformationForFreeDrawOpen?.RemovePart(m_DrawInterfaceFree);
                m_DrawInterfaceFree.Dispose();
                m_DrawInterfaceFree = null;
            }
            if (destroyClosed && DrawInterfaceFreeClosed != null)
            {
                m_UndoRedoControlInformationForFreeDrawClosed?.RemovePart(DrawInterfaceFreeClosed);
                DrawInterfaceFreeClosed.Dispose();
                // Goes through the property, so the processor's field is cleared as well. This
                // does nothing when there is no processor.
                DrawInterfaceFreeClosed = null;
            }
            if (destroyRepair)
                clearRepairObject(false);
        }

        private void clearRepairObject(bool askUser)
        {
            if (dtj?.m_RepairEditObject == null)
                return;
            // A repair object in mesh edit mode is returned to spline mode and its mesh is dropped
            // before it is disposed.
            if (dtj.m_RepairEditObject.isInMeshEditMode())
            {
                dtj.m_RepairEditObject.setToSplineEditMode(GetPreparationMarginAxisAndUpdateIfNecessary());
                dtj.m_RepairEditObject.setEditMesh(null);
            }
            deattachRepairEventHandlers();
            dtj.m_RepairEditObject.Dispose();
            dtj.m_RepairEditObject = null;
            RaisePropertyChanged(nameof(PreparationMarginRepairIsReady));
        }

        /// <summary>Ends the control's handling of the repair edit mesh: its mouse events go back to Part.</summary>
        private void deattachRepairEventHandlers()
        {
            AttachOrDetatchPartSpecificMouseEvents(true);
        }

        private void ResetRepairButtonImplementation()
        {
            btnRepair.IsChecked = false;
            RaisePropertyChanged(nameof(PreparationMarginRepairIsMeshEditMode));
            RaisePropertyChanged(nameof(PreparationMarginRepairIsReady));
        }

        /// <summary>Asks whether the repaired margin may be replaced.</summary>
        private bool change_from_repair_dialogue()
        {
            return SolverenMessageBox.Show(ConfigBase.Translation["PreparationMarginProcessor.ChangeFromRepair"], Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private bool PreparationMarginIsImportedMarginFromAI(ViewerObject margin)
        {
            // CurrentTooth must be set whenever a margin is passed. The AI margin is recognised by
            // its label, built from the tooth ID and the imported-margin part type.
            return margin != null && margin.Label == ToothPart.CreateNewModelLabel(CurrentTooth.ID, ToothPartType.ImportedMarginFromAI);
        }

        /// <summary>
        /// Null, NaN and both infinities all count as invalid.
        /// </summary>
        private static bool IsInvalidValue(double? value) => !value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value);

        /// <summary>The colour range slider holds the exponent of the distance: interval * 2^exponent.</summary>
        private static double ColormapSliderExponentToDistance(double interval, double exponent) => interval * Math.Pow(2.0, exponent);

        private void HideNeighbors_DisableCurrenctClipPlane()
        {
            // Does nothing without a valid clip plane.
            if (!m_ClipPlane.isValid())
                return;
            m_ClipPlane = new CPlane();
            GetScene()?.set_ViewClipPlanes(7, m_ClipPlane);
            // Backface culling is restored only if a value was saved and Part still exists.
            if (m_TriangleBackfaceCullingOld != null && Part != null)
                Part.TriangleBackfaceCulling = m_TriangleBackfaceCullingOld.Value;
        }

        private void checkBoxHideNeighbors_Unchecked(object sender, RoutedEventArgs e)
        {
            HideNeighbors_DisableCurrenctClipPlane();
            HideNeighborParts(false);
        }

        private void buttonFreeDraw_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (FreeDrawActivated)
                CreateDrawInterfaceFreeIfNeeded();
            UpdateAcceptDrawingChangeVisibility();
            UpdateAcceptEnabled();
        }

        private void PreparationMarginDrawMode_Changed(object sender, RoutedEventArgs e)
        {
            // The magnetic choice is static, so the next control starts with it.
            _PreparationMarginLastUsedMagnetic = buttonFreedrawByFeatureLine.IsChecked == true;
            if (FreeDrawActivated)
                CreateDrawInterfaceFreeIfNeeded();
            UpdateAcceptDrawingChangeVisibility();
            Button_Status();
        }

        /// <summary>Creates the open drawing on the part drawn on (the marker while neighbours are hidden) when free drawing starts.</summary>
        private void CreateDrawInterfaceFreeIfNeeded()
        {
            // There is only one open drawing at a time, and it needs Part.
            if (m_DrawInterfaceFree != null || Part == null)
                return;
            // Draws on the marker while neighbours are hidden, otherwise on Part.
            ViewerObject target = MarkerPart ?? Part;
            m_DrawInterfaceFree = new SplineCurveDrawingInterface(GetScene(), true, false, 3);
            InitializeDrawInterfaceParameters(m_DrawInterfaceFree, false);
            m_DrawInterfaceFree.SetCurrentClickTargetObjects(new List<ViewerObject> { target });
            m_DrawInterfaceFree.CurrentClickTargetObjectSingle = target;
            // Registered with undo and redo here; DestroyDrawInterfaces removes it again.
            m_UndoRedoControlInformationForFreeDrawOpen?.AddPart(m_DrawInterfaceFree);
        }

        private void ExecuteSwitchTo3FingerMode()
        {
            // The flag is cleared so the switch happens only once.
            _forceSwitchTo3FingerMode = false;
            IDentalCADWindow?.UpdateTouchScreenOneFingerRotationModeButton(false);
        }

        private void CreateTextureForPeekThrough()
        {
            MarkerPart?.SetRenderEffectFrom(Part, true);
        }

        private void Part_OnMouseUpObject(ViewerMouseEventArgs args)
        {
            if (args != null)
                lastClick = args.ObjectPartInfo.LocationGlobal;
        }

        private void scene_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A double click starts detection only in detect mode with points ready.
            if (btnDetect.IsChecked == true && ReadyToStart)
                StartDetectorASAP();
        }

        private void hint_Click()
        {
            SolverenNotification.Show(MessageHint1 + "\n" + MessageHint2, Title, false);
        }

        private Task ImportedMarginFromAIHandler(bool? askUser)
        {
            return CheckAndAskForUsingImportedMarginFromAIHandler(askUser);
        }

        /// <summary>Takes the AI margin the processor imported for the tooth as drawing or margin.</summary>
        private void GetAIMargin()
        {
            dtj.UseImportedMarginFromAI(CurrentTooth);
        }

        /// <summary>Generates the tooth part from the chosen margin; false if none could be made.</summary>
        protected virtual async Task<bool> GenerateToothPart()
        {
            if (dtj == null)
                return false;
            // Only an explicit false stops here. A null result from the check still goes on to
            // detection or repair.
            bool? checkedOk = await CheckPrepAndConsistency();
            if (checkedOk == false)
                return false;
            return await detectOrRepair();
        }

        public override async Task PrepareControlActionAsync()
        {
            await InitializeProcessor();
        }

        public override async Task<bool> AcceptAsync()
        {
            if (dtj == null)
                return false;
            // Nothing is torn down when the tooth part cannot be generated, so the control stays
            // usable for another try.
            if (!await GenerateToothPart())
                return false;
            _PreparationMarginLastUsedDetector = btnDetect.IsChecked == true;
            OnAcceptBeforeDispose();
            CleanupDetector(true);
            AbortOnMouseObject();
            SetPreparationMarginRenderEffect(false);
            SetPreparationMarginLighting(false);
            // Clearing the marker disposes it, unless it was Part itself.
            MarkerPart = null;
            RestoreTransparencyAndMouseColliderFlag();
            TemporaryDisableDistanceToAntagonist(false);
            // Only the open drawing is destroyed. The closed drawing and the repair object belong
            // to the processor and are kept.
            DestroyDrawInterfaces(false, true, false);
            // The base accept runs last, after all of the control's own scene state has been
            // undone.
            return await base.AcceptAsync();
        }

        // Set-up and handlers that InitializeProcessor wires ---------------------------------------------------------------

        /// <summary>Post-and-core teeth show their bottom as the overlay to draw the margin against.</summary>
        private void SetOverlayForPostAndCore()
        {
            ToothPart bottom = CurrentTooth?[ToothPartType.BottomTooth];
            // Only post-and-core reconstructions show the bottom. Its visibility is saved first so
            // it can be restored.
            if (bottom != null && CurrentTooth.ReconstructionType == ReconstructionType.NewManufacturedWithPostAndCore)
            {
                SaveVisibilityFlag(bottom);
                bottom.Visible = true;
            }
        }

        private void asyncAwaitHelper_OnIsRunningChanged(object sender, AsyncAwaitHelper.AsyncToggledEventArgs e)
        {
            Button_Status();
        }

        /// <summary>Removes the detector points and the open drawing; the processor's margin and closed drawing stay.</summary>
        private void ClearAllMargins()
        {
            CleanupDetector(false);
            DestroyDrawInterfaces(false, true, false);
        }

        private void Tooth_OnChangedPart(object sender, ChangedEventArgs e)
        {
            Button_Status();
        }

        private void Jaw_OnToothPartChanged(object sender, ChangedEventArgs e)
        {
            Button_Status();
        }

        private string GetToothDescription()
        {
            return CurrentTooth == null ? string.Empty : ConfigBase.Translation["Tooth"] + " " + CurrentTooth.ToothNumber;
        }

        private void PreparationMarginProcessorControl_OnViewerKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Escape cancels only a running detection.
            if (e.KeyCode == System.Windows.Forms.Keys.Escape && detector != null && detector.IsBusy)
            {
                detector.CancelDetection();
                Button_Status();
            }
        }

        private void PreCalculateDistanceToAntoginist()
        {
            dtj?.PreCalculateDistanceToAntagonist(CurrentTooth);
        }

        /// <summary>An imported margin is accepted without the user in the wizard when the setting asks for it.</summary>
        private bool IsAutoAcceptMarginsCase(bool countAsAccepted)
        {
            // Auto-accept never applies outside the wizard, and is overridden by auto-reject or by
            // the user breaking it off.
            if (!IsInsideWizard || _autoRejectImportedMargin || _UserBreakOfAutoAccept)
                return false;
            // The remembered static choice wins over the setting; the setting turns it on only at
            // value 2.
            bool autoAccept = _autoAcceptImportedMargin ?? Config.ApplicationSettings.PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode == 2;
            // A margin needs more than two points before it can be accepted automatically.
            if (!autoAccept || PreparationMargin == null || PreparationMargin.PointCount <= 2)
                return false;
            // Counting is optional, so the case can be tested without being counted as accepted.
            if (countAsAccepted)
                _autoAcceptedCount++;
            return true;
        }

        private void ConfigureSliders()
        {
            if (CurrentTooth == null)
                return;
            // The sliders are configured from the current tooth only.
            var teeth = new List<Tooth> { CurrentTooth };
            ConfigureValueSliderFromParam(teeth, ConstructionParam.PreparationMarginRepairDragRadius, PreparationMarginProcessorRepairSliderDragRadius);
            ConfigureValueSliderFromParam(teeth, ConstructionParam.PreparationMarginRepairMeshCuttingDistance, PreparationMarginProcessorRepairSliderMeshCuttingDistance);
            ConfigureValueSliderFromParam(teeth, ConstructionParam.PreparationMarginRepairSnapDistance, PreparationMarginProcessorRepairSliderSnapDistance);
        }

        private Task updateImageIfPossible()
        {
            IDentalCADWindow?.ShowScanDataAdditionalImageViewerIfRequired();
            return Task.CompletedTask;
        }

        private void executeButtonMoveUpBySlider_Click(object o) => DrawInterfaceFreeClosed?.MoveSelectedControlPointAlongNormal(1);
        private bool canExecuteButtonMoveUpBySlider_Click(object o) => FreeDrawClosedActivated && HasValidDrawnClosedInterface;
        private void executeButtonMoveDownBySlider_Click(object o) => DrawInterfaceFreeClosed?.MoveSelectedControlPointAlongNormal(-1);
        private bool canExecuteButtonMoveDownBySlider_Click(object o) => FreeDrawClosedActivated && HasValidDrawnClosedInterface;
        private void executeButtonFreeDrawClosed_Click(object o) { btnCorrectDraw.IsChecked = true; buttonFreeDrawClosed.IsChecked = true; }
        private bool canExecuteButtonFreeDrawClosed_Click(object o) => buttonFreeDrawClosed.IsEnabled;
        private void executeButtonFreedrawByFeatureLine_Click(object o) { btnCorrectDraw.IsChecked = true; buttonFreedrawByFeatureLine.IsChecked = true; }
        private bool canExecuteButtonFreedrawByFeatureLine_Click(object o) => IsMagneticPossible && buttonFreedrawByFeatureLine.IsEnabled;
        private void executeButtonFreeDraw_Click(object o) { btnCorrectDraw.IsChecked = true; buttonFreeDraw.IsChecked = true; }
        private void executeClearButton_Click(object o) => ClearButton_Checked(clearButton, null);
        private bool canExecuteClearButton_Click(object o) => btnDetect.IsChecked == true && clearButton.IsEnabled;
        private void executeClearButtonFree_Click(object o) => clearButtonFree_Checked(clearButtonFree, null);
        private bool canExecuteClearButtonFree_Click(object o) => btnCorrectDraw.IsChecked == true && clearButtonFree.IsEnabled;

        // Generating and exporting the margin ----------------------------------------------------------------------------

        private ToothPart CutAlongDrawLine(Tooth t, bool writeFeaturesToScanData) => dtj.CutAlongDrawLine(t, DrawInterfaceFreeClosed, writeFeaturesToScanData);

        private ToothPart CutAlongPreparationMargin(Tooth t, bool writeFeaturesToScanData) => dtj.CutAlongPreparationMargin(t, PreparationMargin, writeFeaturesToScanData);

        private ToothPart GenerateRepairedToothPart(Tooth t, bool writeFeaturesToScanData)
        {
            SetConstructionParamsForRepairTool();
            return dtj.GenerateRepairedToothPart(t, writeFeaturesToScanData);
        }

        private async Task RunWithWaitCursor(Func<Task> action)
        {
            // The hourglass is released even when the action throws.
            using (new HourGlassHolder())
            {
                await action();
            }
        }

        /// <summary>The margin to export from the given points, or null when there are none.</summary>
        private PreparationMarginExport FindPrepMarginToExport(List<Vec3> points)
        {
            // Returns null for a null or empty list.
            if (points == null || points.Count == 0)
                return null;
            return new PreparationMarginExport { Tooth = CurrentTooth, VectorPoints = points };
        }

        /// <summary>The scene's margin of the tooth, or null.</summary>
        private PreparationMarginExport FindPrepMarginToExport(List<PreparationMarginExport> margins, Tooth tooth)
        {
            // Returns the first margin whose tooth matches, or null for a null list.
            return margins?.FirstOrDefault(m => m.Tooth == tooth);
        }

        private void CloudCrownGeneration_OnCalculationStartedEvent(CrownGeneration.RunningTaskInformation taskInformation)
        {
            // The calculation events may come from another thread, so the state is updated on the
            // UI thread.
            Dispatcher.BeginInvoke(new Action(() => UpdateCloudCrownGenerationTeethPossibleState(false)));
        }

        private void CloudCrownGeneration_OnCalculationEndedEvent(CrownGeneration.RunningTaskInformation taskInformation, CrownGeneration.CreatedResultInformation finishedWithThisResult)
        {
            Dispatcher.BeginInvoke(new Action(() => UpdateCloudCrownGenerationTeethPossibleState(false)));
        }

        /// <summary>Whether crowns can be generated for the possible teeth; the state is raised for the bindings.</summary>
        private bool UpdateCloudCrownGenerationTeethPossibleState(bool initial)
        {
            // An unknown online probe result (null) still counts as possible; only false blocks
            // generation.
            bool possible = CrownGenerationTeethPossible is { Count: > 0 } && CrownGenerationProcessorControl != null && CrownGenerationTeethOnlineProbeResult != false;
            // The change is raised whether or not generation is possible.
            RaisePropertyChanged(nameof(CrownGenerationTeethPossible));
            return possible;
        }

        private List<Task> GetExportPrepMarginActions(List<Tooth> teeth, Tooth tooth)
        {
            return dtj.GetExportPrepMarginActions(teeth, tooth);
        }

        protected override void Dispose(bool disposing)
        {
            // The flag is set before the base dispose, so BaseWasDisposed is already true during
            // it.
            m_disposing = true;
            base.Dispose(disposing);
        }
    }
}
