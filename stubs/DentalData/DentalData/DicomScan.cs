// Stand-in for the CAD host's DentalData.DicomScan.
namespace DentalData;

public class DicomScan
{
}
