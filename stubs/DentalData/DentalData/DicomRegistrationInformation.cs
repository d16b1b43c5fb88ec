// Stand-in for the CAD host's DentalData.DicomRegistrationInformation: the registration of a jaw to DICOM data.
namespace DentalData;

public class DicomRegistrationInformation
{
    public ToothPart DicomRegistrationMesh { get; set; }
}
