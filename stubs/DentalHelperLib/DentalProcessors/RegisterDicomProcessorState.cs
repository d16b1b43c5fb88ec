// Stand-in for the CAD host's DentalProcessors.RegisterDicomProcessorState: the state of a DICOM registration step.
namespace DentalProcessors
{
    public enum RegisterDicomProcessorState
    {
        RefinementInProgress,
        RefinementSuccessful,
        Finished,
        NotStarted,
        SetMarkers,
        Registration,
        ApplyingBestFitRegistration,
        ExtractedDicomRegistrationMesh,
        BestFitRegistrationDone,
        BestFitEvaluation,
        EvaluationWasAccepted,
        Manual,
        ManualRegistrationState,
        BestFitRegistrationState,
        ImproveRegistration,
        AUTOMATIC_ALIGNMENT_WITH_BFR_READY_TO_START,
        AUTOMATIC_ALIGNMENT_AFTER_BFR,
    }
}
