// Stand-in for the CAD host's DentalServices.CloudBasedCrownGenerationProxy: the route crown generation jobs take.
namespace DentalServices;

public class CloudBasedCrownGenerationProxy
{
    public CloudBasedCrownGenerationProxyType ProxyType { get; set; }

    public static CloudBasedCrownGenerationProxy GetCloudBasedCrownGenerationProxyByProxyType(CloudBasedCrownGenerationProxyType type)
        => new CloudBasedCrownGenerationProxy { ProxyType = type };
}
