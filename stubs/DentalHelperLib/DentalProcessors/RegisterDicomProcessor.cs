// Stand-in for the CAD host's DentalProcessors.RegisterDicomProcessor: the step that registers a jaw scan onto its DICOM scan.
using DentalData;

namespace DentalProcessors
{
    public class RegisterDicomProcessor : RegisterDicomProcessorBase
    {
        public override string ControlTypeName => "DentalProcessorControls.RegisterDicomProcessorControl";

        // Going back to the automatic alignment before the best fit is the host's registration history: nothing is kept here.
        public void RestoreToAutoCTtoMeshAlignmentBeforeBFRState(DicomRegistrationInformation regInfo, Jaw jaw, Scene scene) { }
    }
}
