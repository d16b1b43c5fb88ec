// Stand-in for the CAD host's DentalBaseDotNet.Vec3: a 3D point or direction.
using System.Globalization;

namespace DentalBaseDotNet
{
    public struct Vec3 : IEquatable<Vec3>
    {
        // Fields as in the host's Vec3, so that setting x, y and z assigns the whole vector.
        public double x, y, z;

        public Vec3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double X { get => x; set => x = value; }

        public double Y { get => y; set => y = value; }

        public double Z { get => z; set => z = value; }

        public double this[int i] => i switch { 0 => X, 1 => Y, _ => Z };

        public static Vec3 Zero => new Vec3(0, 0, 0);

        public static Vec3 NaN => new Vec3(double.NaN, double.NaN, double.NaN);

        public static Vec3 AxisX => new Vec3(1, 0, 0);

        public static Vec3 AxisY => new Vec3(0, 1, 0);

        public static Vec3 AxisZ => new Vec3(0, 0, 1);

        // Component-wise, with NaN equal to NaN (so Vec3.NaN == Vec3.NaN).
        public static bool operator ==(Vec3 a, Vec3 b) => a.Equals(b);

        public static bool operator !=(Vec3 a, Vec3 b) => !a.Equals(b);

        public bool Equals(Vec3 o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z);

        public override bool Equals(object obj) => obj is Vec3 o && Equals(o);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public bool isAlmostZero(double eps) => Math.Abs(X) <= eps && Math.Abs(Y) <= eps && Math.Abs(Z) <= eps;

        public double Length => Math.Sqrt(Dot(this));
        public double GetLength() => Length;

        public bool isNaN => double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z);

        public bool isInfinity => double.IsInfinity(X) || double.IsInfinity(Y) || double.IsInfinity(Z);

        public bool isNaN_Or_Infinity => !double.IsFinite(X) || !double.IsFinite(Y) || !double.IsFinite(Z);

        public bool isZeroVector => X == 0 && Y == 0 && Z == 0;

        public double Dot(Vec3 v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vec3 Cross(Vec3 vec) => new Vec3(Y * vec.Z - Z * vec.Y, Z * vec.X - X * vec.Z, X * vec.Y - Y * vec.X);

        public double distanceTo(Vec3 o) => (this - o).Length;

        public void Normalize()
        {
            this = this * (1 / Length);
        }

        // The host's in-place form of *=.
        public void op_MultiplicationAssignment(double s)
        {
            this = this * s;
        }

        public Vec3 GetNormalized() => this * (1 / Length);
        public Vec3 GetNormalizedOrDefault(Vec3 fallback) => Length == 0 || double.IsNaN(Length) ? fallback : GetNormalized();

        // The normalized vector, or the given default for a zero, NaN or infinite vector.

        /// <summary>This vector without its part along the given direction.</summary>
        public Vec3 GetOrthogonalized(Vec3 direction)
        {
            var d = direction.GetNormalized();
            return this - d * Dot(d);
        }

        /// <summary>The angle to the other vector, in radians (callers convert with 180 / PI).</summary>
        public double CalculateInnerAngle(Vec3 o)
            => Math.Acos(Math.Clamp(GetNormalized().Dot(o.GetNormalized()), -1, 1));

        public bool isEqual(Vec3 o, double epsilon = 1e-9) => distanceTo(o) <= epsilon;

        /// <summary>The angle from the other vector to this one, in radians, signed right-handed around the normal.</summary>
        public double CalculateInnerAngleRightHandedSigned(Vec3 o, Vec3 normal)
            => o.Cross(this).Dot(normal) < 0 ? -CalculateInnerAngle(o) : CalculateInnerAngle(o);

        /// <summary>Tilts axis towards reference so that the angle between them is at most maxAngle (radians); true when
        /// the axis was changed.</summary>
        public static bool ClampAxisToAngleLimit(ref Vec3 axis, Vec3 reference, double maxAngle)
        {
            Vec3 r = reference.GetNormalized();
            Vec3 a = axis.GetNormalized();
            double angle = Math.Acos(Math.Clamp(a.Dot(r), -1, 1));
            if (angle <= maxAngle) return false;
            Vec3 perpendicular = a - r * a.Dot(r);
            if (perpendicular.Length == 0) return false;
            perpendicular.Normalize();
            axis = (r * Math.Cos(maxAngle) + perpendicular * Math.Sin(maxAngle)) * axis.Length;
            return true;
        }

        public bool isAlmostEqual(Vec3 v, double epsilon = 1e-6) => (this - v).Length <= epsilon;

        public bool isAlmostEqual_SinglePrecision(Vec3 v) => isAlmostEqual(v, 1e-5);

        public Vec3 MultiplyComponents(Vec3 o) => new Vec3(X * o.X, Y * o.Y, Z * o.Z);

        // The point the fraction t of the way from this point to the other.
        public Vec3 Lerp(Vec3 other, double t) => this + (other - this) * t;

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vec3 operator -(Vec3 a) => new Vec3(-a.X, -a.Y, -a.Z);

        public static Vec3 operator *(Vec3 a, double s) => new Vec3(a.X * s, a.Y * s, a.Z * s);

        public static Vec3 operator *(double s, Vec3 a) => a * s;

        public static Vec3 operator /(Vec3 a, double s) => new Vec3(a.X / s, a.Y / s, a.Z / s);

        public override string ToString() => string.Join(" ", new[] { X, Y, Z }.Select(d => d.ToString("R", CultureInfo.InvariantCulture)));

        // Reads the "x y z" form ToString writes; anything else gives the fallback.
        public static Vec3 FromString(string s, Vec3 fallback)
        {
            var parts = s?.Split(' ');
            if (parts == null || parts.Length != 3)
                return fallback;
            var d = new double[3];
            for (int i = 0; i < 3; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out d[i]))
                    return fallback;
            return new Vec3(d[0], d[1], d[2]);
        }

        // A unit vector at right angles to this one.
        public Vec3 GetOrthogonalVector() => (Math.Abs(x) < 0.9 ? Cross(AxisX) : Cross(AxisY)).GetNormalized();

        // The single-precision epsilon the host compares against.
        public const float FEpsilon = 1.1920929E-07f;
    }
}
