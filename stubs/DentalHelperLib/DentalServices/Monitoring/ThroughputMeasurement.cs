// Stand-in for the CAD host's DentalServices.Monitoring.ThroughputMeasurement, a measured connection speed to the backend.
namespace DentalServices.Monitoring;

public class ThroughputMeasurement
{
    public double UploadBytesPerSecond { get; set; }
}
