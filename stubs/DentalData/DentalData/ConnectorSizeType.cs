// Stand-in for the CAD host's DentalData.ConnectorSizeType: how a connector's cross-section size is given.
namespace DentalData;

public enum ConnectorSizeType
{
    Fixed,
    Area,
    HeightWidth,
}
