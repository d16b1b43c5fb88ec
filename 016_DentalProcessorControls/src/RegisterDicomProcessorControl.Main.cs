using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalProcessorControls.ImplantPlanning;

namespace DentalProcessorControls
{
    /// <summary>
    /// The part of the DICOM registration control that none of its rests holds: the constructor, the processor and
    /// its registration information, the three marker pairs of the three-point registration, and the steps the
    /// click handlers and registration steps of the rests call.
    /// </summary>
    public partial class RegisterDicomProcessorControl
    {
        // The box of the DICOM registration mesh is the registration object's box enlarged by this share.
        private double _scaleFactorROI = 0.1;

        private double _bestFitStopError = 0.0001;
        private double _bestFitMaxDistance = 2.0;
        private double _bestFitOverlaptFactor = 0.9;
        private int _showIntermediateBFRIterationResult = 0;

        // The three markers on the DICOM scan (primary scene) and their counterparts on the jaw scan (helping scene), matched by index.
        private readonly SphereObject[] _dicomMarkers = new SphereObject[3];
        private readonly SphereObject[] _jawScanMarkers = new SphereObject[3];
        private readonly Vec3[] _dicomMarkerLocationsBackup = new Vec3[3];
        private readonly Vec3[] _jawScanMarkerLocationsBackup = new Vec3[3];

        private const double MarkerRadius = 0.5;

        private IProcessorControl _meshEditProcessorControl;
        private DicomSurfaceMeshEditProcessor _dicomSurfaceMeshEditProcessor;
        private int _dicomRegistrationMeshLastBackupIDBeforeMeshEdit;

        private bool _restoreDicomRegistrationMeshButtonIsEnabled;

        private RegisterDicomProcessor _subscribedProcessor;

        public RegisterDicomProcessorControl()
        {
            InitializeComponent();
        }

        private RegisterDicomProcessor m_processor => Processor as RegisterDicomProcessor;

        public DicomRegistrationInformation RegInfo => m_processor?.RegInfo;

        /// <summary>Which marker a click sets next; Lock while no marker may be set.</summary>
        public RegisterDicomProcessorMarkerSettingState CurrentMarkerSettingState { get; set; } = RegisterDicomProcessorMarkerSettingState.Uninitialized;

        // The markers that follow the cursor before a click sets them.
        public SphereObject PrimaryPotentialMarker { get; } = new SphereObject((object)null);

        public SphereObject HelpingPotentialMarker { get; set; }

        // The scene of the helping view that shows the registration object.
        public Scene HelpingScene { get; set; }

        public DicomViewControl DicomViewControl { get; set; }

        // Set while the processor waits for the user to choose further objects to transform.
        public bool PauseAsyncOperation { get; set; }

        public bool IsBFRImprovementsRunning
        {
            get => m_processor != null && m_processor.IsBFRImprovementsRunning;
            set
            {
                if (m_processor != null)
                    m_processor.IsBFRImprovementsRunning = value;
            }
        }

        public bool RestoreDicomRegistrationMeshButtonIsEnabled
        {
            get => _restoreDicomRegistrationMeshButtonIsEnabled;
            set
            {
                _restoreDicomRegistrationMeshButtonIsEnabled = value;
                RaisePropertyChanged(nameof(RestoreDicomRegistrationMeshButtonIsEnabled));
            }
        }

        public bool IsRestoreDicomRegistrationMeshPossible => RegInfo != null && RegInfo.DicomRegistrationMesh != null;

        public bool AllMarkersDefined => _dicomMarkers.All(m => m != null) && _jawScanMarkers.All(m => m != null);

        public bool AnyMarkerDefined => _dicomMarkers.Any(m => m != null) || _jawScanMarkers.Any(m => m != null);

        private bool HasAnyRegistrationObjects => m_processor != null && m_processor.SelectedRegistrationToothPart != null;

        // Goes on only when no choice of further objects to transform is open.
        public bool ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand()
        {
            return m_processor != null && !PauseAsyncOperation;
        }

        // A registration was started and can be rolled back to an earlier step.
        private bool IsRestorePossible => m_processor != null && m_processor.CurrentProcessorState != RegisterDicomProcessorState.NotStarted;

        private bool IsFinalized => m_processor != null &&
                                    (m_processor.CurrentProcessorState == RegisterDicomProcessorState.EvaluationWasAccepted ||
                                     m_processor.CurrentProcessorState == RegisterDicomProcessorState.BestFitRegistrationDone);

        private bool AnyEvaluationOptionChecked =>
            rbEvaluationContinueWithAcceptableResult.IsChecked.GetValueOrDefault() ||
            rbEvaluationContinueWithAcceptableExternalAlignment.IsChecked.GetValueOrDefault() ||
            rbEvaluationContinueWithoutAcceptableAlignment.IsChecked.GetValueOrDefault();

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            if (m_processor == null)
                return;

            if (_subscribedProcessor != null)
            {
                _subscribedProcessor.OnRegistrationStateChangedEvent -= Processor_OnRegistrationStateChangedEvent;
                _subscribedProcessor.OnAdditionalObjectsToApplyRegistrationStartEndEvent -= Processor_OnAdditionalObjectsToApplyRegistrationStartEndEvent;
                _subscribedProcessor.OnUndoManulAlignmentEvent -= Processor_OnUndoManulAlignmentEvent;
            }
            _subscribedProcessor = m_processor;
            m_processor.OnRegistrationStateChangedEvent += Processor_OnRegistrationStateChangedEvent;
            m_processor.OnAdditionalObjectsToApplyRegistrationStartEndEvent += Processor_OnAdditionalObjectsToApplyRegistrationStartEndEvent;
            m_processor.OnUndoManulAlignmentEvent += Processor_OnUndoManulAlignmentEvent;

            Processor_OnRegistrationStateChangedEvent(new RegistrationStateChangedArguments { NewRegistrationState = m_processor.CurrentProcessorState });
        }

        // Accepting runs the evaluation of the registration; it closes the control only when that succeeds.
        protected override Task<bool> OnAcceptAsync() => _preEvaluateDicomRegistrationAsync();

        /// <summary>
        /// Sets the marker of the current marker state: in the primary scene on the DICOM scan, else in the helping
        /// scene on the jaw scan. A marker already set is moved.
        /// </summary>
        public void UpdateMarker(bool inPrimaryScene, Vec3 location)
        {
            int index = (int)CurrentMarkerSettingState;
            if (index < 0 || index > 2)
                return;

            SphereObject[] markers = inPrimaryScene ? _dicomMarkers : _jawScanMarkers;
            Scene scene = inPrimaryScene ? GetScene() : HelpingScene;
            if (markers[index] == null)
            {
                markers[index] = new SphereObject(scene, location, MarkerRadius);
                scene?.AddObject(markers[index]);
            }
            else
            {
                markers[index].Location = location;
            }
        }

        public void DeleteAllMarkers()
        {
            for (int i = 0; i < 3; i++)
            {
                if (_dicomMarkers[i] != null)
                    GetScene()?.RemoveObject(_dicomMarkers[i], true);
                if (_jawScanMarkers[i] != null)
                    HelpingScene?.RemoveObject(_jawScanMarkers[i], true);
                _dicomMarkers[i] = null;
                _jawScanMarkers[i] = null;
            }
        }

        // The markers are shown while they are set and used: in the marker and three-point registration states.
        private void UpdateMarkerVisibility()
        {
            bool visible = m_processor != null &&
                           (m_processor.CurrentProcessorState == RegisterDicomProcessorState.SetMarkers ||
                            m_processor.CurrentProcessorState == RegisterDicomProcessorState.Registration);
            foreach (var marker in _dicomMarkers.Concat(_jawScanMarkers).Where(m => m != null))
                marker.Visible = visible;
        }

        // With markers missing, the next click sets the first marker pair that is not complete.
        private void IntelligentOptionSelector()
        {
            for (int i = 0; i < 3; i++)
            {
                if (_dicomMarkers[i] == null || _jawScanMarkers[i] == null)
                {
                    CurrentMarkerSettingState = (RegisterDicomProcessorMarkerSettingState)i;
                    return;
                }
            }
        }

        public bool IsSelectedRegistrationObjectWithinROI(OBox3 boundingBoxOfSelectedRegistrationObject, OBox3 roi)
        {
            if (roi == null || roi.IsEmpty || boundingBoxOfSelectedRegistrationObject == null || boundingBoxOfSelectedRegistrationObject.IsEmpty)
                return false;
            return boundingBoxOfSelectedRegistrationObject.Corners.All(roi.Contains);
        }

        private void StartThreePointRegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            StartThreePointRegistrationProcess();
        }

        private async Task StartThreePointRegistration(DicomScan dicomObject, DicomRegistrationInformation regInfo, ToothPart selectedRegistrationObject, Scene scene, Jaw jaw)
        {
            await ApplyThreePointRegistrationAsync(dicomObject, regInfo, selectedRegistrationObject, scene, jaw);
        }

        public async Task<bool> StartBestFitMatchingAsync(DicomScan dicomObject, DicomRegistrationInformation regInfo, ToothPart selectedRegistrationObject, Scene scene, Jaw jaw)
        {
            return await ApplyBestFitRegistrationAsync(dicomObject, regInfo, selectedRegistrationObject, scene, jaw);
        }

        // The fit itself is the processor's; it leaves the matrix as it is when it refuses.
        private bool PerformBestFitRegistration(ref Matrix4 bfrMatrix, ref double error, ViewerObject accumulatedObject, Registration3DSettings registrationSettings, Scene scene, ToothPart dicomRegistrationMesh)
        {
            return m_processor.PerformBestFitRegistration(GetJaw(), scene, RegInfo, accumulatedObject, dicomRegistrationMesh, AsyncAwaitHelper.WatchDog) == RetVal.OK;
        }

        private bool GenerateSurfaceMesh(OBox3 roi)
        {
            return m_processor.ExtractDicomRegistrationMesh(roi, AsyncAwaitHelper.WatchDog) == RetVal.OK;
        }

        // The evaluation can be taken over only when one of its options is chosen.
        private bool bta()
        {
            return AnyEvaluationOptionChecked;
        }

        private void ResetAllEvaluationOptions()
        {
            rbEvaluationContinueWithAcceptableResult.IsChecked = false;
            rbEvaluationContinueWithAcceptableExternalAlignment.IsChecked = false;
            rbEvaluationContinueWithoutAcceptableAlignment.IsChecked = false;
        }

        private void UpdateAcceptRejectButtonState(RegisterDicomProcessorState state)
        {
            AcceptEnabled = state != RegisterDicomProcessorState.NotStarted && (AnyEvaluationOptionChecked || AllMarkersDefined);
        }

        // Shows the tab of the step the processor is in.
        private void UpdateControlContent(RegisterDicomProcessorState state)
        {
            switch (state)
            {
                case RegisterDicomProcessorState.SetMarkers:
                case RegisterDicomProcessorState.Registration:
                    evaluationThreePointAlignmentTab.IsSelected = true;
                    break;
                case RegisterDicomProcessorState.ApplyingBestFitRegistration:
                case RegisterDicomProcessorState.ExtractedDicomRegistrationMesh:
                case RegisterDicomProcessorState.BestFitRegistrationDone:
                case RegisterDicomProcessorState.BestFitRegistrationState:
                    bestFitAlignmentTab.IsSelected = true;
                    break;
                case RegisterDicomProcessorState.ManualRegistrationState:
                    manualAlignmentTab.IsSelected = true;
                    break;
                case RegisterDicomProcessorState.BestFitEvaluation:
                case RegisterDicomProcessorState.Manual:
                case RegisterDicomProcessorState.EvaluationWasAccepted:
                    evaluationFinalAlignmentTab.IsSelected = true;
                    break;
            }
        }

        private void UpdateBackNextProceedingFlags()
        {
            if (m_processor != null)
                UpdateAcceptRejectButtonState(m_processor.CurrentProcessorState);
        }

        // The DICOM scan is shown as an iso surface while its registration mesh is not, and the other way round.
        private void UpdateViewerObjectVisibilitiesInPrimaryScene()
        {
            if (RegInfo?.DicomRegistrationMesh != null && DicomObject != null)
                RegInfo.DicomRegistrationMesh.Visible = m_processor.CurrentProcessorState == RegisterDicomProcessorState.ExtractedDicomRegistrationMesh;
            GetScene()?.EnforceDrawSoon();
        }

        private void UpdateViewerObjectVisibilityInHelpingObjects()
        {
            if (m_processor?.SelectedRegistrationObject?.RegistrationObjectInHelpingView != null)
                m_processor.SelectedRegistrationObject.RegistrationObjectInHelpingView.Visible = m_processor.CurrentProcessorState == RegisterDicomProcessorState.SetMarkers;
            HelpingScene?.EnforceDrawSoon();
        }

        // The preset of the views is the host's; the views are redrawn for the new state.
        private void UpdateImplantPlanningVisualizationPreset(RegisterDicomProcessorState state)
        {
            ImplantPlanningHelper.EnforceDrawSoonAll();
        }

        private void ResetViewDirectionInHelpingView()
        {
            if (HelpingScene != null && m_processor?.SelectedRegistrationObject?.RegistrationObjectInHelpingView != null)
                HelpingScene.ZoomToBox(m_processor.SelectedRegistrationObject.RegistrationObjectInHelpingView.BoundingBoxO.GetScaled(RegisterDicomProcessorBase.ZoomBoxScaleFactor));
        }

        private void UpdateMarkedSurfaceRegionVisualizationOnRegistrationObject()
        {
            GetScene()?.EnforceDrawSoon();
        }

        private void UpdatePanoramaIntersectionLineRenderEffect(ToothPart part)
        {
            ImplantPlanningHelper.EnforceDrawSoonAll();
        }

        private void SetSelectedRegistrationObjectToUndoRedoControl(ToothPart part)
        {
            manualAlignmentControl.ProcessorControl = this;
        }

        private bool AskToRejectManualRegistration()
        {
            return manualAlignmentControl.AskToRejectManualRegistration();
        }

        // Takes the manual movement of the registration object over into the manual registration matrix.
        private void UpdateManualRegistrationMatrixAndResetSelectedRegistrationObject(Jaw jaw, Scene scene, DicomRegistrationInformation regInfo, DicomScan dicomObject)
        {
            if (m_processor?.SelectedRegistrationToothPart == null || regInfo == null || !m_processor.IsRegistrationInfluencedManuallySinceProcessorStart)
                return;

            Matrix4 manual = m_processor.MatrixToWorldOfSelectedRegistrationObjectBeforeManualAlignment.Inverse() * m_processor.SelectedRegistrationToothPart.MatrixToWorld;
            regInfo.ManualRegistrationMatrix = regInfo.ManualRegistrationMatrix * manual;
            regInfo.RegistrationInfluencedManually = true;
        }

        private void UndoBestFitRegistrationOfSelectedRegistrationObject()
        {
            ResetToThreePointRegistrationState();
        }

        // Accepts by itself when the chosen option is enough to go on.
        private void InvokeAutoAcceptOnControl()
        {
            if (AcceptEnabled && IsInsideWizard)
                _ = AcceptAsync();
        }

        /// <summary>
        /// Lets the user choose a jaw scan file, loads it into the scene as a jaw scan of the jaw and makes it the registration
        /// object; nothing changes when no file is chosen.
        /// </summary>
        private async Task LoadRegistrationObjectManually()
        {
            Jaw jaw = GetJaw();
            Scene scene = GetScene();
            if (jaw == null || scene == null)
                return;
            string title = ConfigBase.Translation.StringFormat("AddRemoveMeshLoadMesh", ConfigBase.Translation[ToothPartType.JawScan.ToString()]);
            var fileNames = Scene.GetMeshFilenamesFromDialog(title, false, true, jaw.ProjectDir, null);
            if (fileNames == null || fileNames.Count == 0)
                return;
            ToothPart jawScan = (await scene.LoadToothPartsByFileNamesAsync(title, ToothPartType.JawScan, fileNames.ToArray(), false, null)).FirstOrDefault();
            if (jawScan == null)
                return;
            jaw.AddParts(new[] { jawScan });
            m_processor.SelectedRegistrationToothPart = jawScan;
            m_processor.SelectedRegistrationObject = new RegisterDicomProcessorBase.RegistrationObject { RegistrationObjectInPrimaryView = jawScan, RegistrationObjectInPrimaryViewOriginalPartType = jawScan.PartType };
        }

        private void ResetDicomRegistrationMesh()
        {
            if (RegInfo?.DicomRegistrationMesh != null)
                GetScene()?.RemoveObject(RegInfo.DicomRegistrationMesh, true);
            m_processor?.ResetDicomRegistrationMesh();
            RestoreDicomRegistrationMeshButtonIsEnabled = IsRestoreDicomRegistrationMeshPossible;
        }

        private void OpenRegistrationMarkerTool()
        {
            MarkerToolButton_Click(this, null);
        }

        private void CloseRegistrationMarkerToolAndEnableHostControl()
        {
            if (DentalCADWindow != null)
                DentalCADWindow.IsEnabled = true;
            IsBFRImprovementsRunning = false;
            if (m_processor != null)
                UpdateImplantPlanningVisualizationPreset(m_processor.CurrentProcessorState);
        }

        // Opens the mesh editor on the DICOM registration mesh; CloseMeshEditToolWindow takes its result.
        private void OpenDicomRegistrationMeshEditProcessorControl()
        {
            if (RegInfo?.DicomRegistrationMesh == null || m_processor == null || ProcessorFactory == null)
                return;

            IProcessor processor;
            _meshEditProcessorControl = ProcessorFactory.CreateControlAndProcessor(out processor, typeof(DicomSurfaceMeshEditProcessor), m_processor.ApplicableTeeth);
            _dicomSurfaceMeshEditProcessor = processor as DicomSurfaceMeshEditProcessor;
            if (_meshEditProcessorControl == null || _dicomSurfaceMeshEditProcessor == null)
                return;
            _meshEditProcessorControl.Loaded += OnToolWindowOpenLoaded;

            _dicomRegistrationMeshLastBackupIDBeforeMeshEdit = RegInfo.DicomRegistrationMesh.BackupCount;
            new ControlHostDialog(_meshEditProcessorControl, true, CloseMeshEditToolWindow, this);
            ImplantPlanningHelper.DisallowOpeningOfSecondaryViews = true;
        }
    }
}
