// Stand-in for the CAD host's DentalData.DicomScan (a loaded DICOM series).
namespace DentalData
{
    public class DicomScan
    {
    }
}
