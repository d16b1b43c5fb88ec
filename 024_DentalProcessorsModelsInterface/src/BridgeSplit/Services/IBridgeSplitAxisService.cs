/*
 * Declares geometric queries for bridge splitting: whether a tooth may take part in axis
 * determination, the current bridge axis, and a stump's insertion axis. It also declares
 * center-location lookups that return a nullable tuple whose axis is itself nullable, so a result
 * can be absent or carry a center without an axis.
 */
namespace DentalProcessors.Models.Interface.BridgeSplit.Services;

public interface IBridgeSplitAxisService
{
    bool IsToothAllowedForAxisDetermination(Tooth tooth);

    Vec3 GetCurrentBridgeAxis(ToothPart bridgePart);

    Vec3 GetInsertionAxisOfNearestStumpToSplitter(BridgeSplitModel splitModel);

    (Vec3 center, Vec3? axis)? CenterLocationAndAxisAtAnyTooth(IEnumerable<Tooth> teeth);

    (Vec3 center, Vec3? axis)? CenterLocationAndAxisAtTooth(Tooth loadAtThisTooth);

    (Vec3 center, Vec3? axis)? CenterLocationAndAxisBetweenTeeth(Tooth tooth1, Tooth tooth2);

    (Vec3 center, Vec3? axis)? CenterLocationAndAxisOfPart(ToothPart placeForThisBridge);
}
