// Stand-in for the CAD host's DentalProcessors.RegistrationStateChangedArguments: the new state a DICOM registration processor reports.
namespace DentalProcessors
{
    public class RegistrationStateChangedArguments
    {
        public RegisterDicomProcessorState NewRegistrationState { get; set; }
    }
}
