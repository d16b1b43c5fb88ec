// Stand-in for the CAD host's DentalData.ArtiRegisterSettings, the parameters of the articulator registration.
namespace DentalData;

public class ArtiRegisterSettings
{
    public double PreCollapseFromQuality { get; set; }
    public double PreCollapseFromEdgeLength { get; set; }
    public double PreCollapseToQuality { get; set; }
    public double PreCollapseToEdgeLength { get; set; }
    public double MaxDistanceDefault { get; set; }
    public double OverlapFactorDefault { get; set; }
    public double PointRegistrationRadius { get; set; }
    public bool SurfaceNormalsMayBeInverted { get; set; }
}
