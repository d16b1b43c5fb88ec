// Stand-in for the CAD host's DentalData.ImplantPlanning.RegisterDicomProcessorRegistrationObject (a scan registered onto a DICOM volume).
namespace DentalData.ImplantPlanning
{
    public class RegisterDicomProcessorRegistrationObject
    {
        public ToothPart RegistrationObjectInPrimaryView { get; set; }
    }
}
