// Stand-in for the CAD host's DentalBaseDotNet.Vec3, a 3D point or direction.
namespace DentalBaseDotNet;

public struct Vec3 : IEquatable<Vec3>
{
    public double x, y, z;

    public Vec3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

    public static Vec3 Zero => new(0, 0, 0);
    public static Vec3 AxisX => new(1, 0, 0);
    public static Vec3 AxisY => new(0, 1, 0);
    public static Vec3 AxisZ => new(0, 0, 1);
    public static Vec3 NaN => new(double.NaN, double.NaN, double.NaN);

    public double Length => Math.Sqrt(x * x + y * y + z * z);
    public bool isNaN => double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z);
    public bool isInfinity => double.IsInfinity(x) || double.IsInfinity(y) || double.IsInfinity(z);
    public bool isNaN_Or_Infinity => isNaN || isInfinity;
    public bool isZeroVector => x == 0 && y == 0 && z == 0;

    public double Dot(Vec3 o) => x * o.x + y * o.y + z * o.z;
    public Vec3 Cross(Vec3 o) => new(y * o.z - z * o.y, z * o.x - x * o.z, x * o.y - y * o.x);
    public double distanceTo(Vec3 o) => (this - o).Length;
    public Vec3 GetNormalized() => this / Length;
    public void Normalize() => this = GetNormalized();
    public double this[int i] => i switch { 0 => x, 1 => y, _ => z };
    /// <summary>This vector without its part along the given direction.</summary>
    public Vec3 GetOrthogonalized(Vec3 direction)
    {
        var d = direction.GetNormalized();
        return this - d * Dot(d);
    }
    /// <summary>The angle to the other vector, in degrees.</summary>
    public double CalculateInnerAngle(Vec3 o)
        => Math.Acos(Math.Clamp(GetNormalized().Dot(o.GetNormalized()), -1, 1)) * 180 / Math.PI;
    public bool isEqual(Vec3 o, double epsilon = 1e-9) => distanceTo(o) <= epsilon;

    public static Vec3 operator +(Vec3 a, Vec3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vec3 operator -(Vec3 a, Vec3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vec3 operator -(Vec3 a) => new(-a.x, -a.y, -a.z);
    public static Vec3 operator *(Vec3 a, double s) => new(a.x * s, a.y * s, a.z * s);
    public static Vec3 operator *(double s, Vec3 a) => a * s;
    public static Vec3 operator /(Vec3 a, double s) => new(a.x / s, a.y / s, a.z / s);
    public static bool operator ==(Vec3 a, Vec3 b) => a.Equals(b);
    public static bool operator !=(Vec3 a, Vec3 b) => !a.Equals(b);

    /// <summary>Component-wise, with NaN equal to NaN (so Vec3.NaN == Vec3.NaN).</summary>
    public bool Equals(Vec3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
    public override bool Equals(object obj) => obj is Vec3 o && Equals(o);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => $"({x}, {y}, {z})";
}
