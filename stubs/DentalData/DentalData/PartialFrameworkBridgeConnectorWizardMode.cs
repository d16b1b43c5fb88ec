// Stand-in for the CAD host's DentalData.PartialFrameworkBridgeConnectorWizardMode: how the bridge connectors of a partial framework are made.
namespace DentalData
{
    public enum PartialFrameworkBridgeConnectorWizardMode
    {
        none,
        TooThin,
    }
}
