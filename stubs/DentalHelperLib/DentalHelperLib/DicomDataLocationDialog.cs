// Stand-in for the CAD host's DicomDataLocationDialog: asks where DICOM data of a project lies.
namespace DentalHelperLib
{
    public class DicomDataLocationDialog
    {
    }
}
