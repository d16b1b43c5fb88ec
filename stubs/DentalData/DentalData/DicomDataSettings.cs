// Stand-in for the CAD host's DentalData.DicomDataSettings: the display settings kept with loaded DICOM data.
namespace DentalData;

public class DicomDataSettings
{
    public double CurrentXRayThreshold { get; set; }
    public double? CurrentIsoSurfaceThresholdValue { get; set; }

    // The density references of tissue and tooth found in the data; null while unknown.
    public float? ReferenceForTissue { get; set; }
    public float? ReferenceForTooth { get; set; }

    // Raised by the host when a density reference of the data changes.
    public event EventHandler<DensityReferenceChangedEventArgs> DensityReferenceChanged;
}
