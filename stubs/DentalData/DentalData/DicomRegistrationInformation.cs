// Stand-in for the CAD host's DentalData.DicomRegistrationInformation: the registration of a jaw to DICOM data.
namespace DentalData;

public class DicomRegistrationInformation
{
    public ToothPart DicomRegistrationMesh { get; set; }

    public DentalBaseDotNet.OBox3 DicomRegistrationMeshROI { get; set; }

    public float DicomRegistrationMeshIsoThreshold { get; set; }

    public bool MarkedRegionsOnRegistrationObjectExist { get; set; }

    public ToothPart SelectedRegistrationObject { get; set; }
}
