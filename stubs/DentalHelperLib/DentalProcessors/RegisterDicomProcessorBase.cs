// Stand-in for the CAD host's DentalProcessors.RegisterDicomProcessorBase: registers a jaw's scan to DICOM data. Mesh
// extraction and best-fit alignment belong to the geometry kernel, which is not here: those calls refuse.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class RegisterDicomProcessorBase : IProcessor
    {
        // The registration object of the step: its copy shown in the helping view.
        public class RegistrationObject : DentalData.ImplantPlanning.RegisterDicomProcessorRegistrationObject
        {
        }

        // The scale of the box a view zooms to around the registration object, and the wait (ms) between checks of a pause.
        public const double ZoomBoxScaleFactor = 1.2;
        public const int TASK_TIME_DELAY_UNIT_NEXT_PAUSE_CHECK = 50;

        public bool FalseColorModeEnabled { get; set; }
        public bool IsDistanceColoringUpdateRequired { get; set; }
        public int DistanceVisualizationMethod { get; set; }
        public bool HasDicomRegistrationMeshAtProcessorStart { get; set; }

        // The distance (mm) the false colouring reaches its last colour at.
        public double FalseColorMaxDistance { get; set; }

        // Whether the patient's DICOM scan is the one moved (aligned) in every registration.
        public bool? PatientDicomScanWillAlwaysBeAligned { get; set; }

        // The host's registration snapshots: the stand-in keeps none, so there is nothing to back up, restore or discard.
        public void BackupRegistrationInformation() { }
        public void DiscardRegistrationInformation() { }
        public void RestoreProcessorFromLastSnapshotUntilState(RegisterDicomProcessorState state) => CurrentProcessorState = state;

        public Task EnterState(RegisterDicomProcessorState state)
        {
            CurrentProcessorState = state;
            return Task.CompletedTask;
        }

        public Task PrepareProcessorAction() => Task.CompletedTask;

        public void AcceptOrRejectCurrentSubprocessorAction(bool accept) { }

        public void FinalizeAction() { }

        // Moving the other parts along with the DICOM scan is the geometry kernel's: nothing is moved here.
        public void ApplyDicomTransformationToOtherParts(Matrix4 transformation, DicomRegistrationInformation regInfo, Jaw jaw, List<ViewerObject> viewerObjects, Scene scene) { }
        public void ApplyDicomTransformationToOtherParts(Matrix4 transformation, DicomRegistrationInformation regInfo, Jaw jaw, Scene scene) { }
        public void CheckAndRequestTransformationOfViewerObjectsOnDemand(Scene scene, List<ViewerObject> viewerObjects) { }

        public void InitializeDistanceColoringOfSelectedRegistrationObject() { }
        public void TurnOnFreeformingForSelectedRegistrationObject() { }
        public void TurnOffFreeformingForSelectedRegistrationObject() { }

        public void RestoreToNonRegistrationState(Jaw jaw, Scene scene, DicomScan dicomObject, DicomRegistrationInformation regInfo) { }
        public void RestoreToThreePointRegistrationState(DicomRegistrationInformation regInfo, Jaw jaw, Scene scene) { }
        public void RestoreToThreePointRegistrationState(DicomScan dicomObject, DicomRegistrationInformation regInfo, Jaw jaw, Scene scene, bool resetMarkers) { }

        public DicomRegistrationInformation RegInfo { get; set; }

        public DicomScan DicomObject { get; set; }

        private RegisterDicomProcessorState _currentProcessorState;

        // A change of the state is reported to the control.
        public RegisterDicomProcessorState CurrentProcessorState
        {
            get => _currentProcessorState;
            set
            {
                bool changed = _currentProcessorState != value;
                _currentProcessorState = value;
                if (changed)
                    OnRegistrationStateChangedEvent?.Invoke(new RegistrationStateChangedArguments { NewRegistrationState = value });
            }
        }

        public event Action<RegistrationStateChangedArguments> OnRegistrationStateChangedEvent;

        // Raised with true when the user is to choose further objects the registration moves, with false when that ends.
        public event Action<bool> OnAdditionalObjectsToApplyRegistrationStartEndEvent;

        public event Action OnUndoManulAlignmentEvent;

        public RegistrationObject SelectedRegistrationObject { get; set; }

        public ToothPart SelectedRegistrationToothPart { get; set; }

        public int DicomRegistrationMeshVertexCountUnprocessed { get; set; }

        public int UsedFeatureLabelForBFR { get; set; }

        public bool IsBFRImprovementsRunning { get; set; }

        public bool IsProcessorRejecting { get; set; }

        public bool RegistrationHasChangedSinceProcessorStart { get; set; }

        // Where the selected registration object stood before the manual alignment, and whether it was moved by hand since the
        // processor started.
        public Matrix4 MatrixToWorldOfSelectedRegistrationObjectBeforeManualAlignment { get; set; } = Matrix4.Identity;

        public bool IsRegistrationInfluencedManuallySinceProcessorStart { get; set; }

        // The scaling of the box is the host's: no box here.
        public OBox3 GetScaledOBoxOfSelectedRegistrationObject() => OBox3.EmptyBox;

        public RetVal ExtractDicomRegistrationMesh(OBox3 roi, AsyncOperationWatchDog watchDog) => RetVal.ERROR;

        public ViewerObject GenerateAccumulatedViewerObject(List<ToothPart> parts, Scene scene) => null;

        public RetVal PerformBestFitRegistration(Jaw jaw, Scene scene, DicomRegistrationInformation regInfo, ViewerObject accumulatedObject,
                                                 ToothPart dicomRegistrationMesh, AsyncOperationWatchDog watchDog) => RetVal.ERROR;

        public void ResetDicomRegistrationMesh()
        {
            if (RegInfo != null)
                RegInfo.DicomRegistrationMesh = null;
        }

        // The host updates its views for the new state; nothing to update here.
        public void OnRegistrationStateChanged(RegisterDicomProcessorState state) { }

        public void RestoreToNonRegistrationState(Jaw jaw, Scene scene, DicomRegistrationInformation regInfo) { }

        public void SetupRegistrationObjectForNextMarkingSession(int textureId) { }

        public void UpdateFeatureLabelingAndStoreDeformationWeightsOfRegistrationObject() { }
    }
}
