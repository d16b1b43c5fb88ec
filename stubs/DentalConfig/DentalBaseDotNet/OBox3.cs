// Stand-in for the CAD host's DentalBaseDotNet.OBox3: an oriented box given by its center and three half axes.
namespace DentalBaseDotNet;

public class OBox3
{
    private readonly Vec3[] axes = new Vec3[3];

    public OBox3() { }

    /// <summary>The oriented box that covers the axis aligned box.</summary>
    public OBox3(ABox3 box) : this(box.Center, new Vec3((box.Max.x - box.Min.x) * 0.5, 0, 0), new Vec3(0, (box.Max.y - box.Min.y) * 0.5, 0), new Vec3(0, 0, (box.Max.z - box.Min.z) * 0.5)) { }

    public OBox3(Vec3 axis0, Vec3 axis1, Vec3 axis2) : this(Vec3.Zero, axis0, axis1, axis2) { }

    public OBox3(Vec3 center, Vec3 axisX, Vec3 axisY, Vec3 axisZ)
    {
        Center = center;
        axes[0] = axisX; axes[1] = axisY; axes[2] = axisZ;
    }

    /// <summary>The axis aligned box around the points; empty for no points.</summary>
    public OBox3(List<Vec3> points)
    {
        if (points == null || points.Count == 0) return;
        var min = new Vec3(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z));
        var max = new Vec3(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z));
        var half = (max - min) * 0.5;
        Center = min + half;
        axes[0] = new Vec3(half.X, 0, 0); axes[1] = new Vec3(0, half.Y, 0); axes[2] = new Vec3(0, 0, half.Z);
    }

    // The twelve edges between the corners (corner i and i with one axis bit flipped).
    public List<LineSegment> Edges
    {
        get
        {
            var edges = new List<LineSegment>();
            for (int i = 0; i < 8; i++)
                for (int bit = 1; bit < 8; bit <<= 1)
                    if ((i & bit) == 0)
                        edges.Add(new LineSegment(GetCorner(i), GetCorner(i | bit)));
            return edges;
        }
    }

    // The length of the box's diagonal.
    public double DiagonalLength => (AxisLengths * 2).Length;
    public Vec3 Diagonal => AxisLengths * 2;

    /// <summary>The point of the box nearest to p (p itself when inside, unless only the surface counts).</summary>
    public Vec3 GetNearestPoint(Vec3 p, bool onSurfaceOnly)
    {
        var d = p - Center;
        var result = Center;
        bool inside = true;
        double nearestFace = double.MaxValue;
        int nearestAxis = 0;
        double nearestSign = 1;
        for (int i = 0; i < 3; i++)
        {
            double len = axes[i].Length;
            if (len == 0) continue;
            var dir = axes[i] * (1 / len);
            double t = d.Dot(dir);
            if (Math.Abs(t) > len) inside = false;
            if (len - Math.Abs(t) < nearestFace)
            {
                nearestFace = len - Math.Abs(t);
                nearestAxis = i;
                nearestSign = t < 0 ? -1 : 1;
            }
            result += dir * Math.Clamp(t, -len, len);
        }
        if (inside && onSurfaceOnly)
        {
            var dir = axes[nearestAxis].GetNormalized();
            result += dir * (nearestSign * nearestFace);
        }
        return result;
    }

    /// <summary>Whether the plane cuts the box (corners on both sides or on it).</summary>
    public bool Intersect(CPlane plane)
    {
        if (IsEmpty) return false;
        bool below = false, above = false;
        for (int i = 0; i < 8; i++)
        {
            double d = plane.SignedDistance(GetCorner(i));
            if (d <= 0) below = true;
            if (d >= 0) above = true;
        }
        return below && above;
    }

    /// <summary>The box around the objects' bounding boxes with its first axis along the direction.</summary>
    public OBox3(List<ViewerObject> objects, Vec3 direction)
        : this(objects, direction, direction.GetNormalized().Cross(Math.Abs(direction.GetNormalized().X) < 0.9 ? AxisXUnit : AxisYUnit))
    {
    }

    /// <summary>The box around the objects' bounding boxes with its first axis along the direction and its second along
    /// the second direction (made perpendicular to the first).</summary>
    public OBox3(List<ViewerObject> objects, Vec3 direction, Vec3 secondDirection)
    {
        Vec3 d = direction.GetNormalized();
        Vec3 u = (secondDirection - d * secondDirection.Dot(d)).GetNormalized();
        Vec3 w = d.Cross(u);
        Vec3[] frame = { d, u, w };
        var corners = objects.Where(o => o.BoundingBox != null && !o.BoundingBox.IsEmpty).SelectMany(o => Enumerable.Range(0, 8).Select(o.BoundingBox.GetCorner)).ToList();
        if (corners.Count == 0) { Center = Vec3.Zero; axes[0] = axes[1] = axes[2] = Vec3.Zero; return; }
        Vec3 center = Vec3.Zero;
        for (int i = 0; i < 3; i++)
        {
            double lo = corners.Min(c => c.Dot(frame[i])), hi = corners.Max(c => c.Dot(frame[i]));
            center = center + frame[i] * ((lo + hi) / 2);
            axes[i] = frame[i] * ((hi - lo) / 2);
        }
        Center = center;
    }

    private static Vec3 AxisXUnit => new(1, 0, 0);
    private static Vec3 AxisYUnit => new(0, 1, 0);

    // The index of the axis most nearly parallel to the direction.
    public int GetAxisId(Vec3 direction)
    {
        Vec3 d = direction.GetNormalized();
        int best = 0;
        for (int i = 1; i < 3; i++)
            if (Math.Abs(axes[i].GetNormalized().Dot(d)) > Math.Abs(axes[best].GetNormalized().Dot(d))) best = i;
        return best;
    }

    public static OBox3 EmptyBox => new();

    public bool IsEmpty => axes.All(a => a.Length == 0);

    // The largest corner coordinates of the box in each world direction.
    public Vec3 Max => Center + new Vec3(axes.Sum(a => Math.Abs(a.x)), axes.Sum(a => Math.Abs(a.y)), axes.Sum(a => Math.Abs(a.z)));

    // The half lengths of the box along its three axes.
    public Vec3 Extends => new(axes[0].Length, axes[1].Length, axes[2].Length);

    // The eight corners: the center plus or minus each half axis.
    public List<Vec3> Corners
    {
        get
        {
            var corners = new List<Vec3>();
            for (int i = 0; i < 8; i++)
                corners.Add(Center + axes[0] * ((i & 1) == 0 ? -1 : 1) + axes[1] * ((i & 2) == 0 ? -1 : 1) + axes[2] * ((i & 4) == 0 ? -1 : 1));
            return corners;
        }
    }

    // Lengthens each half axis, on both sides, by the part of the offset along it.
    public void ExtendAxisLengthOffset(Vec3 offset)
    {
        for (int i = 0; i < 3; i++)
        {
            var dir = axes[i].GetNormalized();
            if (!dir.isNaN_Or_Infinity && !dir.isZeroVector)
                axes[i] = axes[i] + dir * Math.Abs(offset.Dot(dir));
        }
    }

    public OBox3 GetScaled(double factor) => new(Center, axes[0] * factor, axes[1] * factor, axes[2] * factor);

    /// <summary>Whether the ray meets the box; near and far are the ray parameters where it enters and leaves (slabs of the three axes).</summary>
    public bool IntersectRay(Ray ray, ref double near, ref double far)
    {
        double tMin = double.NegativeInfinity, tMax = double.PositiveInfinity;
        for (int i = 0; i < 3; i++)
        {
            double e = axes[i].Length;
            if (e == 0)
                return false;
            Vec3 u = axes[i] * (1 / e);
            double p = u.Dot(Center - ray.Origin), f = u.Dot(ray.Direction);
            if (Math.Abs(f) < 1e-12)
            {
                if (Math.Abs(p) > e)
                    return false;
                continue;
            }
            double t1 = (p - e) / f, t2 = (p + e) / f;
            tMin = Math.Max(tMin, Math.Min(t1, t2));
            tMax = Math.Min(tMax, Math.Max(t1, t2));
            if (tMin > tMax)
                return false;
        }
        near = tMin;
        far = tMax;
        return true;
    }

    /// <summary>Whether the two boxes overlap: no separating axis among the faces of both and their edge crossings.</summary>
    public bool Intersect(OBox3 other)
    {
        if (IsEmpty || other.IsEmpty) return false;
        var candidates = axes.Concat(other.axes).ToList();
        foreach (var a in axes)
            foreach (var b in other.axes)
                candidates.Add(a.Cross(b));
        var d = other.Center - Center;
        foreach (var n in candidates.Where(c => c.Length > 1e-12))
        {
            double radius = axes.Sum(a => Math.Abs(a.Dot(n))) + other.axes.Sum(b => Math.Abs(b.Dot(n)));
            if (Math.Abs(d.Dot(n)) > radius) return false;
        }
        return true;
    }

    // Inside when the offset from the centre projects within each half-axis.
    public bool Contains(Vec3 p)
    {
        var d = p - Center;
        return !IsEmpty && axes.All(a => Math.Abs(d.Dot(a)) <= a.Dot(a));
    }

    public Vec3 Center { get; set; }

    // The host's box is a value type that callers read from a nullable result; the box itself here.
    public OBox3 Value => this;

    /// <summary>Grows the box along its own axes until it holds the corners of the other box; an empty box takes the other one.</summary>
    public void ExtendBy(OBox3 pOBox, bool removeExtendedFlag = false)
    {
        var other = pOBox;
        bool keepCenter = removeExtendedFlag;
        if (other == null || other.IsEmpty) return;
        if (IsEmpty)
        {
            Center = other.Center;
            for (int i = 0; i < 3; i++) axes[i] = other.axes[i];
            return;
        }
        var shift = Vec3.Zero;
        var half = new double[3];
        for (int i = 0; i < 3; i++)
        {
            var d = axes[i].GetNormalized();
            double lo = -axes[i].Length, hi = axes[i].Length;
            for (int c = 0; c < 8; c++)
            {
                double t = (other.GetCorner(c) - Center).Dot(d);
                lo = Math.Min(lo, t);
                hi = Math.Max(hi, t);
            }
            if (keepCenter)
                half[i] = Math.Max(-lo, hi);
            else
            {
                half[i] = (hi - lo) / 2;
                shift += d * ((hi + lo) / 2);
            }
            axes[i] = d * half[i];
        }
        Center += shift;
    }
    public Vec3 GetAxis(int i) => axes[i];

    // Corner i (0 to 7): bit k of i picks the + or - end of half-axis k.
    public Vec3 GetCorner(int i) => Center + axes[0] * ((i & 1) == 0 ? -1 : 1) + axes[1] * ((i & 2) == 0 ? -1 : 1) + axes[2] * ((i & 4) == 0 ? -1 : 1);
    public Vec3 AxisLengths => new(axes[0].Length, axes[1].Length, axes[2].Length);
    public void SetAxisLength(int i, double length) => axes[i] = axes[i].GetNormalized() * length;

    /// <summary>The plane through the center with the given normal.</summary>
    public CPlane GetPlane(Vec3 normal) => new(normal, Center);

    public OBox3 GetTransformed(Matrix4 m) => new(m * Center, m.MultDirMatrix(axes[0]), m.MultDirMatrix(axes[1]), m.MultDirMatrix(axes[2]));

    /// <summary>The extent of the box along a direction, measured from a point: the smallest and largest signed distance.</summary>
    public void GetSpan(Vec3 direction, out double min, out double max, Vec3 from)
    {
        var d = direction.GetNormalized();
        double c = (Center - from).Dot(d);
        double r = axes.Sum(a => Math.Abs(a.Dot(d)));
        min = c - r;
        max = c + r;
    }

    /// <summary>Cuts away the part of the box in front of the plane along one of its axes.</summary>
    public void TrimByPlane(CPlane plane)
    {
        for (int i = 0; i < 3; i++)
        {
            var a = axes[i];
            if (a.isZeroVector || Math.Abs(a.GetNormalized().Dot(plane.Normal)) < 0.999) continue;
            GetSpan(plane.Normal, out var lo, out var hi, Vec3.Zero);
            double cut = Math.Clamp(plane.DistanceToOrigin, lo, hi);
            double newLo = lo, newHi = cut;
            Center += plane.Normal * (((newLo + newHi) / 2) - ((lo + hi) / 2));
            axes[i] = a.GetNormalized() * ((newHi - newLo) / 2);
            return;
        }
    }

    // The box of the objects' bounding boxes along the scene axes.
    public OBox3(List<ViewerObject> objects) : this(objects.Where(o => o.BoundingBox != null && !o.BoundingBox.IsEmpty).SelectMany(o => Enumerable.Range(0, 8).Select(o.BoundingBox.GetCorner)).ToList()) { }

    public OBox3 GetScaled(Vec3 factor) => new(Center, axes[0] * factor.X, axes[1] * factor.Y, axes[2] * factor.Z);
}
