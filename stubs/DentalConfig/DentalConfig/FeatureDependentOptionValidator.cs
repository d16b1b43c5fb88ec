// Stand-in for the CAD host's DentalConfig.FeatureDependentOptionValidator: whether an option's feature dependency is met.
namespace DentalConfig
{
    public static class FeatureDependentOptionValidator
    {
        public static bool ShowThisOption(string featureDependency, string featureDependencyAlternative)
        {
            return string.IsNullOrEmpty(featureDependency) && string.IsNullOrEmpty(featureDependencyAlternative);
        }
    }
}
