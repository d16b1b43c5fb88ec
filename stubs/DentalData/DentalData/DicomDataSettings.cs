// Stand-in for the CAD host's DentalData.DicomDataSettings: the display settings kept with loaded DICOM data.
namespace DentalData;

public class DicomDataSettings
{
    public double CurrentXRayThreshold { get; set; }
    public double? CurrentIsoSurfaceThresholdValue { get; set; }
}
