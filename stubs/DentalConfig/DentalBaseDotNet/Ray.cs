// Stand-in for the CAD host's DentalBaseDotNet.Ray.
namespace DentalBaseDotNet;

public record struct Ray(Vec3 Origin, Vec3 Direction)
{
    public static Ray operator -(Ray r) => new(r.Origin, -r.Direction);

    // A ray with a finite origin and a direction.
    public bool isValid => !Origin.isNaN_Or_Infinity && !Direction.isNaN_Or_Infinity && !Direction.isZeroVector;

    public Vec3 GetPoint(double distance) => Origin + Direction * distance;

    // The point of the ray nearest to p (the origin for points behind it).
    public Vec3 GetNearestPoint(Vec3 p) => GetPoint(Math.Max(0.0, (p - Origin).Dot(Direction) / Direction.Dot(Direction)));

    // The point where the ray's line meets the plane; false for an invalid ray or one parallel to the plane.
    public bool Intersect(CPlane plane, ref Vec3 point)
    {
        Vec3 n = plane.Normal.GetNormalized();
        double denom = n.Dot(Direction);
        if (!isValid || denom == 0 || double.IsNaN(denom))
            return false;
        point = GetPoint((plane.DistanceToOrigin - n.Dot(Origin)) / denom);
        return true;
    }
}
