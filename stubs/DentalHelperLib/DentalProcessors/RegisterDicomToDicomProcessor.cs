// Stand-in for the CAD host's DentalProcessors.RegisterDicomToDicomProcessor: the step that registers a second DICOM scan onto the first.
using DentalData;

namespace DentalProcessors
{
    public class RegisterDicomToDicomProcessor : RegisterDicomProcessorBase
    {
        public override string ControlTypeName => "DentalProcessorControls.ImplantPlanning.RegisterDicomToDicomProcessorControl";

        // Set when the step closes with all alignment information discarded.
        public bool IsProcessorClosingWithDiscardAlignmentInformation { get; set; }

        // Going back to the best-fit refinement is the host's registration history: nothing is kept here.
        public void RestoreToBFRRefinementState(DicomRegistrationInformation regInfo, Jaw jaw, Scene scene) { }
    }
}
