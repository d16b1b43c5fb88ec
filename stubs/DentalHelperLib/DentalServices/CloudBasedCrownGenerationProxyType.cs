// Stand-in for the CAD host's DentalServices.CloudBasedCrownGenerationProxyType: where crown generation jobs are sent.
namespace DentalServices;

public enum CloudBasedCrownGenerationProxyType
{
    WelnodorDiskCloudBackend,
    OwnServer,
}

public static class CloudBasedCrownGenerationProxyTypeExtensions
{
    public static bool IsOwnServerProxyType(this CloudBasedCrownGenerationProxyType type) => type == CloudBasedCrownGenerationProxyType.OwnServer;
}
