// Stand-in for the CAD host's DentalBaseDotNet.IBridgeSplitDotNet, the geometry kernel's bridge splitting.
namespace DentalBaseDotNet;

public interface IBridgeSplitDotNet
{
    bool IsValidForSplitBridge(ViewerObject bridge);
    bool IsValidSplitter(ViewerObject splitter);
    RetVal SplitBridge(ViewerObject bridge, ViewerObject splitter, Vec3 splitterAxis, ViewerObject part1, ViewerObject part2, AsyncOperationWatchDog watchDog);
    int? WasPreparationCut(ViewerObject bridge, ViewerObject splitter, ViewerObject part1, ViewerObject part2, Dictionary<int, Vec3> toothCenters);
    int? WasBottomCut(ViewerObject bridge, ViewerObject part1, ViewerObject part2, Dictionary<int, Vec3> toothCenters);
}
