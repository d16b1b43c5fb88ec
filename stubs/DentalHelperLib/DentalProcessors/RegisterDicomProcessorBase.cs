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
        public class RegistrationObject
        {
            public ToothPart RegistrationObjectInHelpingView { get; set; }
        }

        public DicomRegistrationInformation RegInfo { get; set; }

        public DicomScan DicomObject { get; set; }

        public RegisterDicomProcessorState CurrentProcessorState { get; set; }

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
