// Stand-in for the CAD host's DentalBaseDotNet.Vec3: a 3D vector.
namespace DentalBaseDotNet
{
    public struct Vec3
    {
        public double X, Y, Z;

        public Vec3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vec3 Zero => new Vec3(0, 0, 0);

        public static Vec3 NaN => new Vec3(double.NaN, double.NaN, double.NaN);

        public static Vec3 AxisX => new Vec3(1, 0, 0);

        public static Vec3 AxisY => new Vec3(0, 1, 0);

        public static Vec3 AxisZ => new Vec3(0, 0, 1);

        public static Vec3 operator -(Vec3 v) => new Vec3(-v.X, -v.Y, -v.Z);

        public static Vec3 operator *(Vec3 a, double s) => new Vec3(a.X * s, a.Y * s, a.Z * s);

        // Component-wise, with NaN equal to NaN (so Vec3.NaN == Vec3.NaN).
        public static bool operator ==(Vec3 a, Vec3 b) => a.Equals(b);

        public static bool operator !=(Vec3 a, Vec3 b) => !a.Equals(b);

        public bool Equals(Vec3 o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z);

        public override bool Equals(object obj) => obj is Vec3 o && Equals(o);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public double distanceTo(Vec3 o) => Math.Sqrt((X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y) + (Z - o.Z) * (Z - o.Z));
    }
}
