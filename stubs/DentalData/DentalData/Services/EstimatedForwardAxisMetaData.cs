// Stand-in for the CAD host's DentalData.Services.EstimatedForwardAxisMetaData: the estimated axes saved with a scan.
using DentalBaseDotNet;

namespace DentalData.Services;

public record EstimatedForwardAxisMetaData(Vec3 UpAxis)
{
    public Vec3 ForwardAxis { get; init; }
}
