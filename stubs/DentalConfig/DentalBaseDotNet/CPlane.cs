// Stand-in for the CAD host's DentalBaseDotNet.CPlane: a plane given by its unit normal and its distance to the origin.
namespace DentalBaseDotNet;

public struct CPlane
{
    public CPlane(Vec3 pNormal, Vec3 pPoint) : this(pNormal, pNormal.GetNormalized().Dot(pPoint)) { }

    public CPlane(Vec3 pNormal) : this(pNormal, 0d) { }
    public CPlane(Vec3 p1, Vec3 p2, Vec3 p3) : this((p2 - p1).Cross(p3 - p1), p1) { }

    public CPlane(Vec3 normal, double distanceToOrigin)
    {
        Normal = normal.GetNormalized();
        DistanceToOrigin = distanceToOrigin;
    }

    public static CPlane NaN => new(Vec3.NaN, double.NaN);
    // The plane z = 0.
    public static CPlane ZPlane => new(Vec3.AxisZ, 0.0);

    public Vec3 Normal { get; }
    public double DistanceToOrigin { get; }
    /// <summary>The point of the plane nearest the origin.</summary>
    public Vec3 Point => Normal * DistanceToOrigin;

    /// <summary>How far a ray from the origin point runs along the direction until it meets the plane; NaN when it never does.</summary>
    public double GetDistanceInRayDirection(Vec3 origin, Vec3 direction)
    {
        double along = Normal.Dot(direction);
        double t = along == 0 ? double.NaN : -SignedDistance(origin) / along;
        return t >= 0 ? t * direction.Length : double.NaN;
    }

    public bool IsEqual(CPlane other) => Normal.Equals(other.Normal) && DistanceToOrigin == other.DistanceToOrigin;
    public bool IsValid => !Normal.isNaN_Or_Infinity && !Normal.isZeroVector;
    public bool isValid() => IsValid;

    /// <summary>A unit vector lying in the plane.</summary>
    public Vec3 BasisVector0 => projectVector(Math.Abs(Normal.x) < 0.9 ? Vec3.AxisX : Vec3.AxisY).GetNormalized();
    /// <summary>The unit vector in the plane at right angles to BasisVector0.</summary>
    public Vec3 BasisVector1 => Normal.Cross(BasisVector0).GetNormalized();

    public double SignedDistance(Vec3 p) => Normal.Dot(p) - DistanceToOrigin;
    public Vec3 projectPoint(Vec3 p) => p - Normal * SignedDistance(p);
    public Vec3 projectVector(Vec3 v) => v - Normal * Normal.Dot(v);

    // The signed distance of a point from the plane.
    public double GetDistance(Vec3 p) => SignedDistance(p);

    // The (unsigned) distance of a point from the plane.
    public double distanceTo(Vec3 p) => Math.Abs(SignedDistance(p));

    // Equal when normal and distance to the origin agree in single precision.
    public bool IsEqual_SinglePrecision(CPlane o)
        => (float)Normal.x == (float)o.Normal.x && (float)Normal.y == (float)o.Normal.y && (float)Normal.z == (float)o.Normal.z && (float)DistanceToOrigin == (float)o.DistanceToOrigin;

    // The point this plane and the two others share; false when two of them run parallel.
    public bool intersect(CPlane b, CPlane c, ref Vec3 point)
    {
        double det = Normal.Dot(b.Normal.Cross(c.Normal));
        if (det == 0 || double.IsNaN(det))
            return false;
        point = (b.Normal.Cross(c.Normal) * DistanceToOrigin + c.Normal.Cross(Normal) * b.DistanceToOrigin + Normal.Cross(b.Normal) * c.DistanceToOrigin) / det;
        return true;
    }

    public CPlane GetTransformed(Matrix4 m) => new(m.MultDirMatrix(Normal), m * (Normal * DistanceToOrigin));
}
