// Stand-in for the CAD host's DentalBaseDotNet.IBridgeSplitDotNet.
namespace DentalBaseDotNet;

public interface IBridgeSplitDotNet
{
}
