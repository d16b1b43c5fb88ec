// Stand-in for the CAD host's DentalBaseDotNet.LineSegment: a segment from a start to an end point.
namespace DentalBaseDotNet;

public class LineSegment
{
    // An empty segment (both ends at the origin) whose ends are set later.
    public LineSegment()
    {
    }

    public LineSegment(Vec3 start, Vec3 end)
    {
        Start = start;
        End = end;
    }

    public Vec3 Start { get; set; }

    public Vec3 End { get; set; }

    // The distance of a point from the segment, or from its line when extended.
    public double distanceTo(Vec3 p, bool extended)
    {
        Vec3 d = End - Start;
        double lengthSquared = d.Dot(d);
        double t = lengthSquared == 0 ? 0 : (p - Start).Dot(d) / lengthSquared;
        if (!extended)
        {
            t = Math.Clamp(t, 0, 1);
        }
        return p.distanceTo(Start + d * t);
    }

    // Where the segment (or its line when extended) meets the plane.
    public bool Intersect(CPlane p, ref Vec3 res, bool edgeExtended)
    {
        double d0 = p.SignedDistance(Start);
        double d1 = p.SignedDistance(End);
        if (d0 == d1)
        {
            return false;
        }
        double t = d0 / (d0 - d1);
        if (!edgeExtended && (t < 0 || t > 1))
        {
            return false;
        }
        res = Start + (End - Start) * t;
        return true;
    }
}
