// Stand-in for the CAD host's DentalData.BridgeConnectorShape: a connector cross-section shape of the settings.
namespace DentalData;

public class BridgeConnectorShape
{
    public double? Circularity { get; set; }
    public double? Ellipticity { get; set; }
    public double? ExcentricX { get; set; }
    public double? ExcentricY { get; set; }
    public double? ShapeType { get; set; }
    // The shape with the highest value is the default.
    public int? IsDefault { get; set; }
}
