// Stand-in for the CAD host's DentalData.DicomDataSettings: the display settings of a jaw's DICOM data.
namespace DentalData
{
    public class DicomDataSettings
    {
        public double? CurrentIsoSurfaceThresholdValue { get; set; }
    }
}
