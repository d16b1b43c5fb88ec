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

    public bool HasBestFitRegistration => !BestFitRegistrationMatrix.isIdentity && !BestFitRegistrationMatrix.isZero;

    // How an alignment step was made.
    public enum AlignmentType
    {
        MANUALLY,
    }

    // Stores the matrix of an alignment step under its type.
    public void UpdateAlignmentByType(AlignmentType type, DentalBaseDotNet.Matrix4 matrix)
    {
        if (type == AlignmentType.MANUALLY)
        {
            ManualRegistrationMatrix = matrix;
            RegistrationInfluencedManually = true;
        }
    }

    // How the user chose to align the DICOM scan.
    public enum DICOMAlignmentWorkflowOptions
    {
        DoNotPlaceAnyAnchorPinOrAlignToConstructApplyInsertionIntoFullArch
    }

    public DICOMAlignmentWorkflowOptions? SelectedDICOMAlignmentWorkflowByUser { get; set; }
}
