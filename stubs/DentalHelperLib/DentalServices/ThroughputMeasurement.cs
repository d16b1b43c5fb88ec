// Stand-in for the CAD host's DentalServices.ThroughputMeasurement: a measured transfer rate to the cloud backend.
namespace DentalServices;

public class ThroughputMeasurement
{
    public double UploadBytesPerSecond { get; set; }
}
