// Stand-in for the CAD host's DentalProcessors.RegisterDicomProcessor: the step that registers a jaw scan onto its DICOM scan.
namespace DentalProcessors
{
    public class RegisterDicomProcessor : RegisterDicomProcessorBase
    {
        public override string ControlTypeName => "DentalProcessorControls.RegisterDicomProcessorControl";
    }
}
