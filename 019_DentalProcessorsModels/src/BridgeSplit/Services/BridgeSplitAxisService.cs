/*
 * Derives insertion axes and placement frames for bridge splitting from tooth and part geometry.
 * It picks the axis of the eligible tooth nearest the splitter and reads the last stored bridge
 * axis, falling back to a computed default. It also returns center and axis pairs for one tooth,
 * two teeth, the first usable tooth of a list, or a part. Tooth mesial axes are negated for
 * quadrants 1 and 4; part axes are returned as stored.
 */
using DentalData;
using DentalBaseDotNet;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;

namespace DentalProcessors.Models.BridgeSplit.Services;

internal class BridgeSplitAxisService: IBridgeSplitAxisService
{
    /// <summary>
    /// This metadata key is shared with the metadata service, which writes the axis under it after
    /// a split; GetCurrentBridgeAxis reads it back.
    /// </summary>
    internal const string BridgeSplitterLastAxisMetaKey = "BridgeSplitterLastAxis";

    /// <summary>
    /// The result is NaN when there are no applicable teeth or the splitter center is not finite.
    /// It is also NaN when the nearest eligible tooth yields no direction.
    /// </summary>
    public Vec3 GetInsertionAxisOfNearestStumpToSplitter(BridgeSplitModel splitModel)
    {
        ArgumentNullException.ThrowIfNull(splitModel.BridgeSplitter);
        ArgumentNullException.ThrowIfNull(splitModel.ApplicableTeeth);

        if (!splitModel.ApplicableTeeth.Any())
        {
            return Vec3.NaN;
        }

        var close = splitModel.BridgeSplitter.GetCenter();
        if (close.isNaN_Or_Infinity)
        {
            return Vec3.NaN;
        }

        // If no tooth passes the filter, MinBy yields null, and the null-conditional chain falls
        // through to NaN.
        return splitModel.ApplicableTeeth!
            .Where(t => IsToothAllowedForAxisDetermination(t))
            .MinBy(DistanceTo(close))
            ?.GetPrimaryInsertionDirection(out _)
               ?? Vec3.NaN;
    }

    /// <summary>
    /// A tooth qualifies only if it has a part with an axis or a single insertion part. That single
    /// part must not be shared by several teeth, as in a bridge. The primary direction must also be
    /// finite and non-zero.
    /// </summary>
    public bool IsToothAllowedForAxisDetermination(Tooth tooth)
    {
        tooth.GetInsertionDirection(out var partWithAxis, true);
        var dir = tooth.GetPrimaryInsertionDirection(out var singlePart);
        if (partWithAxis is null && singlePart is null
            || singlePart is not null && singlePart.Teeth.Count > 1)
        {
            return false;
        }

        return !dir.isNaN_Or_Infinity && !dir.isZeroVector;
    }

    /// <summary>
    /// The stored direction, or the default axis computed from the bridge teeth, is mapped through
    /// the part's MatrixToWorld before being returned.
    /// </summary>
    public Vec3 GetCurrentBridgeAxis(ToothPart bridgePart)
    {
        var m = bridgePart.MatrixToWorld;
        var defaultAxis = Tooth.AxisInsertionForBridge(bridgePart.Teeth);
        var init = bridgePart.GetMeshData_Direction(BridgeSplitterLastAxisMetaKey, true) ?? defaultAxis;
        return m.MultDirMatrix(init);
    }

    /// <summary>
    /// Null when either tooth lacks a center. The center is the midpoint; for centers (0,0,0) and
    /// (2,0,0) it is (1,0,0). The axis is null if either mesial axis is NaN, infinite or zero.
    /// </summary>
    public (Vec3 center, Vec3? axis)? CenterLocationAndAxisBetweenTeeth(Tooth tooth1, Tooth tooth2)
    {
        if (tooth1.Center is not {} p1 || tooth2.Center is not {} p2)
        {
            return null;
        }
        var cS = (p1 + p2)  * 0.5;
        if (tooth1.AxisMesial.isNaN_Or_Infinity || tooth1.AxisMesial.isZeroVector
            || tooth2.AxisMesial.isNaN_Or_Infinity || tooth2.AxisMesial.isZeroVector
            )
        {
            return (cS, null);
        }
        // Each mesial axis is flipped by its own tooth's quadrant, as for a single tooth; the two
        // are then summed and normalized, which gives the average direction.
        var ab = InvertAxisIfToothInQuadrant1Or4(tooth1, tooth1.AxisMesial) + InvertAxisIfToothInQuadrant1Or4(tooth2, tooth2.AxisMesial);
        ab = ab.GetNormalized();

        return (cS, ab);
    }

    public (Vec3 center, Vec3? axis)? CenterLocationAndAxisAtTooth(Tooth tooth)
    {
        if (tooth?.Center is not { } pI)
        {
            return null;
        }
        if (tooth.AxisMesial.isNaN_Or_Infinity || tooth.AxisMesial.isZeroVector)
        {
            return (pI, null);
        }

        var ab = InvertAxisIfToothInQuadrant1Or4(tooth, tooth.AxisMesial);
        return (pI, ab);
    }

    /// <summary>
    /// Returns the first tooth that has both a center and a valid mesial axis. Failing that, it
    /// returns the first center found with a null axis, or null if no tooth has a center.
    /// </summary>
    public (Vec3 center, Vec3? axis)? CenterLocationAndAxisAtAnyTooth(IEnumerable<Tooth> teeth)
    {
        Vec3? lastP = null;

        foreach (var tooth in teeth)
        {
            if (tooth?.Center is not { } p)
            {
                continue;
            }

            lastP ??= p;
            if (tooth.AxisMesial.isNaN_Or_Infinity || tooth.AxisMesial.isZeroVector)
            {
                continue;
            }

            var inv = InvertAxisIfToothInQuadrant1Or4(tooth, tooth.AxisMesial);
            return (p, inv);
        }

        if (lastP is {} pLast)
        {
            return (pLast, null);
        }

        return null;
    }

    /// <summary>
    /// Unlike the tooth variants, the part's mesial axis is not flipped by quadrant.
    /// </summary>
    public (Vec3 center, Vec3? axis)? CenterLocationAndAxisOfPart(ToothPart part)
    {
        var c = part.Location;
        if (c.isNaN_Or_Infinity)
        {
            return null;
        }

        if (!part.AxisMesial.isNaN_Or_Infinity && !part.AxisMesial.isZeroVector)
        {
            return (c, part.AxisMesial);
        }

        return (c, null);
    }

    /// <summary>
    /// The returned closure captures the splitter position and is used as the MinBy key over teeth.
    /// </summary>
    private static Func<Tooth, double> DistanceTo(Vec3 splitterPos)
    {
        return tooth =>
        {
            var pos = tooth.Center ?? Vec3.NaN;
            if (pos == Vec3.NaN)
            {
                return double.PositiveInfinity;
            }
            return splitterPos.distanceTo(pos);
        };
    }

    /// <summary>
    /// Negates the axis for quadrants 1 and 4 and returns it unchanged for any other quadrant.
    /// </summary>
    private static Vec3 InvertAxisIfToothInQuadrant1Or4(Tooth tooth, Vec3 axis)
    {
        if (tooth.Quadrant is 1 or 4)
        {
            return -axis;
        }
        return axis;
    }
}
