// Stand-in for the CAD host's DentalBaseDotNet.FeatureLabel.
namespace DentalBaseDotNet;

public enum FeatureLabel
{
    None,
    NONE = None,
}
