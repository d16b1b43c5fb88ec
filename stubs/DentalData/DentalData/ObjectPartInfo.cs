// Stand-in for the CAD host's DentalData.ObjectPartInfo.
namespace DentalData;

public class ObjectPartInfo
{
}
