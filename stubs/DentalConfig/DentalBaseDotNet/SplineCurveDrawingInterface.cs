// Stand-in for the CAD host's DentalBaseDotNet.SplineCurveDrawingInterface: a spline the user draws by control points
// (no drawing here; control points are kept and stored to mesh meta data).
namespace DentalBaseDotNet;

public class SplineCurveDrawingInterface : ViewerObject
{
    public SplineCurveDrawingInterface(object viewer, bool allowInserting, bool loop, int degree)
    {
        ClosedSpline = loop;
        IsActive = allowInserting;
        CurveType = degree;
    }

    public int CurveType { get; }
    public List<Vec3> ControlPoints { get; } = new();
    public int ControlPointCount => ControlPoints.Count;
    public bool ClosedSpline { get; set; }
    public bool IsActive { get; set; }
    public bool HideControlPoints { get; set; }
    public bool IgnoreMouseEventsOnHiddenControlPoints { get; set; }
    public double ControlPointRadius { get; set; }
    public double ControlPointRadiusNearMouse { get; set; }
    public System.Drawing.Color ColorOfLine { get; set; }
    public System.Drawing.Color ColorOfErrors { get; set; }
    public System.Drawing.Color ColorOfControlPoints { get; set; }
    public List<ViewerObject> ClickTargetObjects { get; private set; } = new();
    public ViewerObject CurrentClickTargetObjectSingle { get; set; }
    public bool CurrentClickTargetObjectDoNotProjectRenderPoints { get; set; }
    // Removing a point needs the mouse over it (not just both buttons pressed anywhere).
    public bool DisallowRemovingPointsByClickingBothButtonsWithoutHoveringOverAControlPoint { get; set; }
    // When the control points last changed (ms; the host's editing updates it too).
    public ulong LastChangedTimeInMs { get; private set; }

    public void ClearControlPoints()
    {
        ControlPoints.Clear();
        LastChangedTimeInMs = (ulong)DateTimeOffset.Now.ToUnixTimeMilliseconds();
    }

    // The centre of the control points.
    public override Vec3 Location => ControlPoints.Count == 0 ? Vec3.NaN : ControlPoints.Aggregate(Vec3.Zero, (sum, p) => sum + p) * (1.0 / ControlPoints.Count);

    public void SetCurrentClickTargetObjects(List<ViewerObject> objects) => ClickTargetObjects = objects;
    public void RecomputeRenderPoints() { }
    // The normal of a control point is the host's rendering matter; the point is kept.
    public void AddControlPoint(Vec3 point, Vec3 normal) => ControlPoints.Add(point);
    public Vec3 GetCenter() => Location;

    // The curve is drawn through its control points (the host's render points are the smoothed curve; the control
    // polygon here): the point at parameter u (0..1 by arc length) and the polygon's normal there.
    public Vec3 RenderPointByParameterBetween0And1(double u, bool skipDoublePoints, out Vec3 normal)
    {
        normal = Vec3.Zero;
        if (ControlPoints.Count == 0) return Vec3.NaN;
        if (ControlPoints.Count == 1) return ControlPoints[0];
        double total = 0;
        for (int i = 1; i < ControlPoints.Count; i++) total += ControlPoints[i].distanceTo(ControlPoints[i - 1]);
        double target = Math.Clamp(u, 0, 1) * total;
        for (int i = 1; i < ControlPoints.Count; i++)
        {
            var segment = ControlPoints[i] - ControlPoints[i - 1];
            double length = segment.Length;
            if (target <= length || i == ControlPoints.Count - 1)
            {
                normal = length == 0 ? Vec3.Zero : segment * (1 / length);
                return ControlPoints[i - 1] + (length == 0 ? Vec3.Zero : segment * (Math.Min(target, length) / length));
            }
            target -= length;
        }
        return ControlPoints[^1];
    }

    // The two neighbouring control points nearest to the reference point.
    public void GetNearestRenderPoint(Vec3 referencePoint, ref int index1, ref int index2)
    {
        if (ControlPoints.Count == 0) return;
        int nearest = 0;
        for (int i = 1; i < ControlPoints.Count; i++)
            if (ControlPoints[i].distanceTo(referencePoint) < ControlPoints[nearest].distanceTo(referencePoint)) nearest = i;
        index1 = nearest;
        if (ControlPoints.Count == 1) { index2 = nearest; return; }
        if (nearest == 0) index2 = 1;
        else if (nearest == ControlPoints.Count - 1) index2 = nearest - 1;
        else index2 = ControlPoints[nearest - 1].distanceTo(referencePoint) < ControlPoints[nearest + 1].distanceTo(referencePoint) ? nearest - 1 : nearest + 1;
    }

    // The curve parameter (0..1 by arc length) midway between two control points.
    public double GetPointParameterBetween0And1(int index1, int index2)
    {
        if (ControlPoints.Count < 2) return 0;
        double total = 0, atIndex1 = 0, atIndex2 = 0;
        for (int i = 1; i < ControlPoints.Count; i++)
        {
            total += ControlPoints[i].distanceTo(ControlPoints[i - 1]);
            if (i == index1) atIndex1 = total;
            if (i == index2) atIndex2 = total;
        }
        return total == 0 ? 0 : (atIndex1 + atIndex2) * 0.5 / total;
    }

    /// <summary>The length of the curve through its control points (closing segment included when closed).</summary>
    public double GetRenderPointArcLength()
    {
        double length = 0;
        for (int i = 1; i < ControlPoints.Count; i++) length += ControlPoints[i].distanceTo(ControlPoints[i - 1]);
        if (ClosedSpline && ControlPoints.Count > 2) length += ControlPoints[^1].distanceTo(ControlPoints[0]);
        return length;
    }

    public void StoreSplineCurveToMeshMetaData(ViewerObject target, string key)
    {
        target.SetMeshData_Int(key + "_Count", ControlPoints.Count);
        target.SetMeshData_Int(key + "_Closed", ClosedSpline ? 1 : 0);
        for (int i = 0; i < ControlPoints.Count; i++) target.SetMeshData_Point($"{key}_{i}", ControlPoints[i]);
    }

    /// <summary>The curve stored under the key, or null when there is none.</summary>
    public static SplineCurveDrawingInterface RestoreSplineCurveFromMeshMetaData(ViewerObject source, string key, bool active)
    {
        if (source.GetMeshData_Int(key + "_Count") is not int count) return null;
        var curve = new SplineCurveDrawingInterface(null, source.GetMeshData_Int(key + "_Closed") == 1, active, 0);
        for (int i = 0; i < count; i++) curve.ControlPoints.Add(source.GetMeshData_Point($"{key}_{i}") ?? Vec3.NaN);
        return curve;
    }

    public Vec3 GetControlPoint(int index) => ControlPoints[index];
    // The index of the control point nearest to position; -1 without control points.
    public int GetNearestControlPointID(Vec3 position)
    {
        int best = -1;
        double bestDistance = double.MaxValue;
        for (int i = 0; i < ControlPoints.Count; i++)
        {
            double d = (ControlPoints[i] - position).Length;
            if (d < bestDistance)
            {
                bestDistance = d;
                best = i;
            }
        }
        return best;
    }
    // The points of the drawn curve; without a renderer the control points stand for them.
    public List<Vec3> RenderPoints => ControlPoints;
    public bool PreparationMarginUserIgnoredToothInconsistensyAlongJaw { get; set; }
    // The margin detector that forecasts the next segment while drawing; none here.
    public void SetPreparationMarginDetectorNone()
    {
    }
    public DateTime Backup_GetTimeOfCurrentStep() => DateTime.Now;
    // Moves the selected control point along its normal (up for a positive direction); nothing is selected here.
    public void MoveSelectedControlPointAlongNormal(int direction)
    {
    }
}
