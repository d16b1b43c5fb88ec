// Stand-in for the CAD host's feature-key check (DentalData.Config.IsFeatureEnabled): no feature key is present, so every feature is refused.
namespace DentalData.Config;

public static class FeatureKeys
{
    public static bool IsFeatureEnabled(string featureName) => false;
}
