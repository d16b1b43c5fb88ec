// Stand-in for the CAD host's DentalData.DensityReferenceType: which density reference of DICOM data is meant.
namespace DentalData;

public enum DensityReferenceType
{
    ABG_Silkolb
}
