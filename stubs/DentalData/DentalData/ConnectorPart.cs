// Stand-in for the CAD host's DentalData.ConnectorPart: the connector tooth part between bridge members.
namespace DentalData;

public class ConnectorPart : ToothPart
{
}
