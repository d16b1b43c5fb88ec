// Stand-in for the CAD host's DentalData.CrownGenActivationMode: when crown generation starts for a tooth (negative: not at all).
namespace DentalData;

public enum CrownGenActivationMode
{
    NotSet = -2,
    Disabled = -1,
    Default = 0,
    Manually = 1,
    AutomaticallyOnLoadOfProject = 2,
    InWizardUserMustClick = 3,
    InWizardAutomatically = 4,
}
