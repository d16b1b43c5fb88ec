// Stand-in for the CAD host's DentalData.BridgeConnectorShape: a connector cross-section shape of the settings.
namespace DentalData;

public class BridgeConnectorShape
{
}
