// Stand-in for the CAD host's DentalData.DicomRegistrationInformation: the registration of a jaw to DICOM data.
namespace DentalData;

public class DicomRegistrationInformation
{
    public ToothPart DicomRegistrationMesh { get; set; }

    public DentalBaseDotNet.OBox3 DicomRegistrationMeshROI { get; set; }

    public float DicomRegistrationMeshIsoThreshold { get; set; }

    public bool MarkedRegionsOnRegistrationObjectExist { get; set; }

    public DentalData.ImplantPlanning.RegisterDicomProcessorRegistrationObject SelectedRegistrationObject { get; set; }

    public string ChecksumOfRegistrationObject { get; set; }

    public bool RegistrationWasPerformedAndWasPrecise { get; set; }

    public bool DicomRegistrationWasPerformedOnExternalLoadedProsthesisMeshForEdentulousCase { get; set; }

    public bool RegistrationInfluencedManually { get; set; }

    public double BFRError { get; set; }

    public DentalBaseDotNet.Matrix4 ThreePointRegistrationMatrix { get; set; } = DentalBaseDotNet.Matrix4.Identity;

    public DentalBaseDotNet.Matrix4 BestFitRegistrationMatrix { get; set; } = DentalBaseDotNet.Matrix4.Identity;

    public DentalBaseDotNet.Matrix4 ManualRegistrationMatrix { get; set; } = DentalBaseDotNet.Matrix4.Identity;

    public bool IsBestFitRegistrationMatrixZero => BestFitRegistrationMatrix.isZero;
}
