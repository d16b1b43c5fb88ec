// Stand-in for the CAD host's DentalData.CircularProfileCurve: the cross-section curve of a connector.
namespace DentalData;

public struct CircularProfileCurve
{
    public double Circularity { get; set; }
    public double Ellipticity { get; set; }
    public double ExcentricX { get; set; }
    public double ExcentricY { get; set; }
}
