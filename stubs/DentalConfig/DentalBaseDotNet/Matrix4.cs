// Stand-in for the CAD host's DentalBaseDotNet.Matrix4, an affine 4x4 transformation (column vectors: M * p).
namespace DentalBaseDotNet;

public struct Matrix4 : IEquatable<Matrix4>
{
    private double[] m;
    private double[] M => m ??= new double[16];

    public double this[int row, int col] { get => M[row * 4 + col]; set => M[row * 4 + col] = value; }

    /// <summary>A matrix from its 16 values, row by row.</summary>
    public Matrix4(params double[] rowMajor) => m = (double[])rowMajor.Clone();

    public static Matrix4 Zero => new() { m = new double[16] };
    public static Matrix4 Identity
    {
        get
        {
            var r = Zero;
            for (int i = 0; i < 4; i++) r[i, i] = 1;
            return r;
        }
    }

    public static Matrix4 Translation(Vec3 t)
    {
        var r = Identity;
        r[0, 3] = t.x; r[1, 3] = t.y; r[2, 3] = t.z;
        return r;
    }

    /// <summary>Rotation by an angle in radians about an axis through a point.</summary>
    public static Matrix4 Rotation(Vec3 axis, double angle, Vec3 center)
    {
        var a = axis.GetNormalized();
        double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
        var r = Identity;
        r[0, 0] = t * a.x * a.x + c; r[0, 1] = t * a.x * a.y - s * a.z; r[0, 2] = t * a.x * a.z + s * a.y;
        r[1, 0] = t * a.x * a.y + s * a.z; r[1, 1] = t * a.y * a.y + c; r[1, 2] = t * a.y * a.z - s * a.x;
        r[2, 0] = t * a.x * a.z - s * a.y; r[2, 1] = t * a.y * a.z + s * a.x; r[2, 2] = t * a.z * a.z + c;
        return Translation(center) * r * Translation(-center);
    }

    public static Matrix4 Rotation(Vec3 axis, double angle) => Rotation(axis, angle, Vec3.Zero);

    /// <summary>Maps world coordinates to the frame with the given origin and axes.</summary>
    public static Matrix4 TransformationToCoordinateSystem(Vec3 axisX, Vec3 axisY, Vec3 axisZ) => TransformationToCoordinateSystem(Vec3.Zero, axisX, axisY, axisZ);

    public static Matrix4 TransformationToCoordinateSystem(Vec3 origin, Vec3 axisX, Vec3 axisY, Vec3 axisZ)
        => TransformationFromCoordinateSystem(origin, axisX, axisY, axisZ).Inverse();

    /// <summary>Maps the frame with the given origin and axes to world coordinates.</summary>
    public static Matrix4 TransformationFromCoordinateSystem(Vec3 origin, Vec3 axisX, Vec3 axisY, Vec3 axisZ)
    {
        var r = Identity;
        r[0, 0] = axisX.x; r[1, 0] = axisX.y; r[2, 0] = axisX.z;
        r[0, 1] = axisY.x; r[1, 1] = axisY.y; r[2, 1] = axisY.z;
        r[0, 2] = axisZ.x; r[1, 2] = axisZ.y; r[2, 2] = axisZ.z;
        r[0, 3] = origin.x; r[1, 3] = origin.y; r[2, 3] = origin.z;
        return r;
    }

    public static Matrix4 operator *(Matrix4 a, Matrix4 b)
    {
        var r = Zero;
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                for (int k = 0; k < 4; k++)
                    r[i, j] += a[i, k] * b[k, j];
        return r;
    }

    public static Vec3 operator *(Matrix4 a, Vec3 p)
        => new(a[0, 0] * p.x + a[0, 1] * p.y + a[0, 2] * p.z + a[0, 3],
               a[1, 0] * p.x + a[1, 1] * p.y + a[1, 2] * p.z + a[1, 3],
               a[2, 0] * p.x + a[2, 1] * p.y + a[2, 2] * p.z + a[2, 3]);

    /// <summary>Transforms a direction (no translation).</summary>
    public Vec3 MultDirMatrix(Vec3 d)
        => new(this[0, 0] * d.x + this[0, 1] * d.y + this[0, 2] * d.z,
               this[1, 0] * d.x + this[1, 1] * d.y + this[1, 2] * d.z,
               this[2, 0] * d.x + this[2, 1] * d.y + this[2, 2] * d.z);

    /// <summary>The inverse of an affine matrix.</summary>
    public Matrix4 Inverse()
    {
        double a = this[0, 0], b = this[0, 1], c = this[0, 2], d = this[1, 0], e = this[1, 1], f = this[1, 2], g = this[2, 0], h = this[2, 1], i = this[2, 2];
        double det = a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        var r = Identity;
        r[0, 0] = (e * i - f * h) / det; r[0, 1] = (c * h - b * i) / det; r[0, 2] = (b * f - c * e) / det;
        r[1, 0] = (f * g - d * i) / det; r[1, 1] = (a * i - c * g) / det; r[1, 2] = (c * d - a * f) / det;
        r[2, 0] = (d * h - e * g) / det; r[2, 1] = (b * g - a * h) / det; r[2, 2] = (a * e - b * d) / det;
        var t = r.MultDirMatrix(new Vec3(this[0, 3], this[1, 3], this[2, 3]));
        r[0, 3] = -t.x; r[1, 3] = -t.y; r[2, 3] = -t.z;
        return r;
    }

    /// <summary>The determinant of the 3x3 rotation/scale part.</summary>
    public double Det3 => this[0, 0] * (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1]) - this[0, 1] * (this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0]) + this[0, 2] * (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]);

    /// <summary>This matrix without its translation.</summary>
    public Matrix4 GetDirMatrix()
    {
        var r = this;
        r.m = (double[])M.Clone();
        r[0, 3] = r[1, 3] = r[2, 3] = 0;
        return r;
    }

    /// <summary>The matrix with its 3x3 part made orthonormal (Gram-Schmidt on the columns).</summary>
    public Matrix4 GetNearestOrthogonalMatrix3(bool keepTranslation = true)
    {
        var x = new Vec3(this[0, 0], this[1, 0], this[2, 0]).GetNormalized();
        var y = new Vec3(this[0, 1], this[1, 1], this[2, 1]).GetOrthogonalized(x).GetNormalized();
        return TransformationFromCoordinateSystem(keepTranslation ? new Vec3(this[0, 3], this[1, 3], this[2, 3]) : Vec3.Zero, x, y, x.Cross(y));
    }

    /// <summary>The rotation that turns direction 'from' into 'to'; opposite directions turn about the preferred axis.</summary>
    public static Matrix4 RotationWithPreferredAxis(Vec3 from, Vec3 to, Vec3 preferredAxis)
    {
        var f = from.GetNormalized();
        var t = to.GetNormalized();
        double angle = Math.Acos(Math.Clamp(f.Dot(t), -1, 1));
        if (angle < 1e-12) return Identity;
        var axis = f.Cross(t);
        return Rotation(axis.Length < 1e-12 ? preferredAxis : axis, angle);
    }

    public bool isNaN => M.Any(double.IsNaN);
    public bool isInfinity => M.Any(double.IsInfinity);
    public bool isNaN_Or_Infinity => isNaN || isInfinity;
    public bool isIdentity => isAlmostEqual(Identity, 0);
    public bool isZero => M.All(v => v == 0);
    public bool isAlmostEqual(Matrix4 o, double epsilon = 1e-9) => M.Zip(o.M, (a, b) => Math.Abs(a - b) <= epsilon).All(ok => ok);
    public bool isAlmostEqual_SinglePrecision(Matrix4 o) => isAlmostEqual(o, 1e-5);

    public bool Equals(Matrix4 o) => M.SequenceEqual(o.M);
    public override bool Equals(object obj) => obj is Matrix4 o && Equals(o);
    public override int GetHashCode() => M.Aggregate(0, (h, v) => HashCode.Combine(h, v));
}
