// Stand-in for the CAD host's DentalData.CircularProfileCurve: the cross-section curve of a connector.
namespace DentalData;

public struct CircularProfileCurve
{
}
