// Stand-in for the CAD host's DentalData.SmileDesign.GingivaSurfaceParams: the gingiva surface the smile photo service builds (thickness scales, resolution).
namespace DentalData.SmileDesign;

public class GingivaSurfaceParams
{
    public GingivaSurfaceParams(double thickness0Scale, double thickness1Scale, int longitudeResolution, int latitudeResolution)
    {
        Thickness0Scale = thickness0Scale;
        Thickness1Scale = thickness1Scale;
        LongitudeResolution = longitudeResolution;
        LatitudeResolution = latitudeResolution;
    }

    public double Thickness0Scale { get; }
    public double Thickness1Scale { get; }
    public int LongitudeResolution { get; }
    public int LatitudeResolution { get; }
}
