// Stand-in for the CAD host's DentalBaseDotNet.Matrix4: a 4x4 transformation matrix, row-major, acting on column vectors.
namespace DentalBaseDotNet
{
    public struct Matrix4
    {
        public Matrix4()
        {
            M = new double[4, 4];
        }

        public double[,] M { get; }

        public double this[int i, int j] { get => M[i, j]; set => M[i, j] = value; }

        public static Matrix4 Zero => new Matrix4();

        public static Matrix4 Identity => Translation(Vec3.Zero);

        public bool isZero => M == null || M.Cast<double>().All(d => d == 0);

        // The XML form of the matrix, row by row, so that XML-serialised models keep it.
        public double[] Values { get => M?.Cast<double>().ToArray(); set { for (int i = 0; i < 16; i++) M[i / 4, i % 4] = value[i]; } }

        public bool isNaN_Or_Infinity => M.Cast<double>().Any(d => !double.IsFinite(d));

        public static Matrix4 Translation(Vec3 v)
        {
            var m = new Matrix4();
            for (int i = 0; i < 4; i++)
                m.M[i, i] = 1;
            m.M[0, 3] = v.X;
            m.M[1, 3] = v.Y;
            m.M[2, 3] = v.Z;
            return m;
        }

        public static Matrix4 Scaling(double s)
        {
            var m = new Matrix4();
            m.M[0, 0] = m.M[1, 1] = m.M[2, 2] = s;
            m.M[3, 3] = 1;
            return m;
        }

        // Rotation by angle (radians) about an axis through the origin.
        public static Matrix4 Rotation(Vec3 axis, double angle)
        {
            axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = axis.X, y = axis.Y, z = axis.Z;
            var m = Identity;
            m.M[0, 0] = t * x * x + c; m.M[0, 1] = t * x * y - s * z; m.M[0, 2] = t * x * z + s * y;
            m.M[1, 0] = t * x * y + s * z; m.M[1, 1] = t * y * y + c; m.M[1, 2] = t * y * z - s * x;
            m.M[2, 0] = t * x * z - s * y; m.M[2, 1] = t * y * z + s * x; m.M[2, 2] = t * z * z + c;
            return m;
        }

        // Rotation by angle (radians) about an axis through center.
        public static Matrix4 Rotation(Vec3 axis, double angle, Vec3 center) => Translation(center) * Rotation(axis, angle) * Translation(-center);

        // Maps local coordinates along the given axes to world coordinates around origin.
        public static Matrix4 TransformationToCoordinateSystem(Vec3 axis1, Vec3 axis2, Vec3 axis3, Vec3 origin)
        {
            var m = Translation(origin);
            var axes = new[] { axis1, axis2, axis3 };
            for (int col = 0; col < 3; col++)
            {
                m.M[0, col] = axes[col].X;
                m.M[1, col] = axes[col].Y;
                m.M[2, col] = axes[col].Z;
            }
            return m;
        }

        public Vec3 MultDirMatrix(Vec3 v) => new Vec3(
            M[0, 0] * v.X + M[0, 1] * v.Y + M[0, 2] * v.Z,
            M[1, 0] * v.X + M[1, 1] * v.Y + M[1, 2] * v.Z,
            M[2, 0] * v.X + M[2, 1] * v.Y + M[2, 2] * v.Z);

        public static Vec3 operator *(Matrix4 m, Vec3 v) => m.MultDirMatrix(v) + new Vec3(m.M[0, 3], m.M[1, 3], m.M[2, 3]);

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            var m = new Matrix4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        m.M[i, j] += a.M[i, k] * b.M[k, j];
            return m;
        }

        // Gauss-Jordan elimination with partial pivoting.
        public Matrix4 Inverse()
        {
            var a = (double[,])M.Clone();
            var inv = Identity;
            for (int col = 0; col < 4; col++)
            {
                int pivot = Enumerable.Range(col, 4 - col).OrderByDescending(r => Math.Abs(a[r, col])).First();
                for (int j = 0; j < 4; j++)
                {
                    (a[col, j], a[pivot, j]) = (a[pivot, j], a[col, j]);
                    (inv.M[col, j], inv.M[pivot, j]) = (inv.M[pivot, j], inv.M[col, j]);
                }
                double p = a[col, col];
                for (int j = 0; j < 4; j++)
                {
                    a[col, j] /= p;
                    inv.M[col, j] /= p;
                }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col];
                    for (int j = 0; j < 4; j++)
                    {
                        a[r, j] -= f * a[col, j];
                        inv.M[r, j] -= f * inv.M[col, j];
                    }
                }
            }
            return inv;
        }
    }
}
