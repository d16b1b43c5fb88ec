// Stand-in for the CAD host's DentalBaseDotNet.Matrix4: a 4x4 transformation matrix, row-major, acting on column vectors.
namespace DentalBaseDotNet
{
    public struct Matrix4 : IEquatable<Matrix4>
    {
        private double[,] m;

        public Matrix4()
        {
            m = new double[4, 4];
        }

        /// <summary>A matrix from its 16 values, row by row.</summary>
        public Matrix4(params double[] rowMajor) : this()
        {
            for (int i = 0; i < 16; i++)
                m[i / 4, i % 4] = rowMajor[i];
        }

        // default(Matrix4) holds no array yet; it reads as all zeros.
        public double[,] M => m ??= new double[4, 4];

        public double this[int row, int col] { get => M[row, col]; set => M[row, col] = value; }

        public static Matrix4 Zero => new Matrix4();

        public static Matrix4 Identity => Translation(Vec3.Zero);

        public bool isZero => m == null || m.Cast<double>().All(d => d == 0);

        public bool isNaN => M.Cast<double>().Any(double.IsNaN);

        public bool isInfinity => M.Cast<double>().Any(double.IsInfinity);

        public bool isNaN_Or_Infinity => isNaN || isInfinity;

        public bool isIdentity => isAlmostEqual(Identity, 0);

        // The XML form of the matrix, row by row, so that XML-serialised models keep it.
        public double[] Values { get => M.Cast<double>().ToArray(); set { for (int i = 0; i < 16; i++) M[i / 4, i % 4] = value[i]; } }

        public static Matrix4 Translation(Vec3 offset)
        {
            var m = new Matrix4();
            for (int i = 0; i < 4; i++)
                m.M[i, i] = 1;
            m.M[0, 3] = offset.X;
            m.M[1, 3] = offset.Y;
            m.M[2, 3] = offset.Z;
            return m;
        }

        public static Matrix4 Scaling(Vec3 factor)
        {
            var m = new Matrix4();
            m.M[0, 0] = factor.X;
            m.M[1, 1] = factor.Y;
            m.M[2, 2] = factor.Z;
            m.M[3, 3] = 1;
            return m;
        }

        public static Matrix4 Scaling(double factor)
        {
            var m = new Matrix4();
            m.M[0, 0] = m.M[1, 1] = m.M[2, 2] = factor;
            m.M[3, 3] = 1;
            return m;
        }

        /// <summary>Scaling by s about a point.</summary>
        public static Matrix4 Scaling(Vec3 s, Vec3 center)
            => Translation(center) * Scaling(s) * Translation(-center);

        public static Matrix4 Scaling(double s, Vec3 center)
            => Translation(center) * Scaling(s) * Translation(-center);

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

        /// <summary>Rotation by an angle in radians about an axis through a point.</summary>
        public static Matrix4 Rotation(Vec3 axis, double angle, Vec3 center)
            => Translation(center) * Rotation(axis, angle) * Translation(-center);

        /// <summary>The rotation that turns direction 'from' into 'to', about the origin.</summary>
        public static Matrix4 Rotation(Vec3 from, Vec3 to) => Rotation(from, to, Vec3.Zero);

        /// <summary>The rotation that turns direction 'from' into 'to', about the given center.</summary>
        public static Matrix4 Rotation(Vec3 axisFrom, Vec3 axisTo, Vec3 rotationCenter)
            => Translation(rotationCenter) * RotationWithPreferredAxis(axisFrom, axisTo, axisFrom.Cross(Vec3.AxisX).Length < 1e-12 ? Vec3.AxisY : axisFrom.Cross(Vec3.AxisX)) * Translation(-rotationCenter);

        /// <summary>The same rotation about the given center.</summary>
        public static Matrix4 RotationWithPreferredAxis(Vec3 from, Vec3 to, Vec3 preferredAxis, Vec3 center)
            => Translation(center) * RotationWithPreferredAxis(from, to, preferredAxis) * Translation(-center);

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

        // Maps local coordinates along the given axes to world coordinates around origin.
        public static Matrix4 TransformationToCoordinateSystem(Vec3 axisX, Vec3 axisY, Vec3 axisZ, Vec3 origin)
        {
            var m = Translation(origin);
            var axes = new[] { axisX, axisY, axisZ };
            for (int col = 0; col < 3; col++)
            {
                m.M[0, col] = axes[col].X;
                m.M[1, col] = axes[col].Y;
                m.M[2, col] = axes[col].Z;
            }
            return m;
        }

        public static Matrix4 TransformationToCoordinateSystem(Vec3 axis1, Vec3 axis2, Vec3 axis3)
            => TransformationToCoordinateSystem(axis1, axis2, axis3, Vec3.Zero);

        /// <summary>Maps the frame with the given origin and axes to world coordinates.</summary>
        public static Matrix4 TransformationFromCoordinateSystem(Vec3 origin, Vec3 axisX, Vec3 axisY, Vec3 axisZ)
            => TransformationToCoordinateSystem(axisX, axisY, axisZ, origin);

        /// <summary>Callers of two host versions: (zero origin, x axis, z axis; y completes it) and (x axis, z axis, y axis).</summary>
        public static Matrix4 TransformationFromCoordinateSystem(Vec3 originOrAxisX, Vec3 axisXOrZ, Vec3 axisZOrY)
            => originOrAxisX.isZeroVector
                ? TransformationFromCoordinateSystem(originOrAxisX, axisXOrZ, axisZOrY.Cross(axisXOrZ), axisZOrY)
                : TransformationToCoordinateSystem(originOrAxisX, axisZOrY, axisXOrZ);

        public Vec3 MultDirMatrix(Vec3 v) => new Vec3(
            M[0, 0] * v.X + M[0, 1] * v.Y + M[0, 2] * v.Z,
            M[1, 0] * v.X + M[1, 1] * v.Y + M[1, 2] * v.Z,
            M[2, 0] * v.X + M[2, 1] * v.Y + M[2, 2] * v.Z);

        public Vec3 Mult(Vec3 v) => this * v;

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

        /// <summary>The determinant of the 3x3 rotation/scale part.</summary>
        public double Det3 => M[0, 0] * (M[1, 1] * M[2, 2] - M[1, 2] * M[2, 1]) - M[0, 1] * (M[1, 0] * M[2, 2] - M[1, 2] * M[2, 0]) + M[0, 2] * (M[1, 0] * M[2, 1] - M[1, 1] * M[2, 0]);

        // Row i of the host's row-vector layout (axes 0..2, translation 3): column i of this stand-in's layout.
        public Vec3 GetRow3(int i) => new Vec3(M[0, i], M[1, i], M[2, i]);
        // The rotation (3x3) part of the matrix, without its translation.

        public void SetRow(int i, Vec3 v) { M[0, i] = v.x; M[1, i] = v.y; M[2, i] = v.z; }

        // The translation of the host's row-vector layout (row 3, columns 0 and 1).
        public double _30 { get => M[0, 3]; set => M[0, 3] = value; }
        public double _31 { get => M[1, 3]; set => M[1, 3] = value; }

        /// <summary>This matrix without its translation.</summary>
        public Matrix4 GetDirMatrix()
        {
            var r = new Matrix4();
            Array.Copy(M, r.M, 16);
            r.M[0, 3] = r.M[1, 3] = r.M[2, 3] = 0;
            return r;
        }

        public Matrix4 GetOrthonormalized3(bool keepTranslation) => GetNearestOrthogonalMatrix3(keepTranslation);

        /// <summary>Splits the matrix into its translation, its 3x3 part, the scaling along the columns and the 3x3 part without that scaling.</summary>
        public void GetTransform(ref Vec3 translation, ref Matrix4 rotation, ref Vec3 scaling, ref Matrix4 rotationWithoutScaling)
        {
            GetTransform(out translation, out _, out _, out scaling, out _, out _);
            rotation = GetDirMatrix();
            rotationWithoutScaling = rotation.GetNearestOrthogonalMatrix3(false);
        }

        /// <summary>The matrix with its 3x3 part made orthonormal (Gram-Schmidt on the columns).</summary>
        public Matrix4 GetNearestOrthogonalMatrix3(bool keepTranslation = true)
        {
            var x = new Vec3(M[0, 0], M[1, 0], M[2, 0]).GetNormalized();
            var y = new Vec3(M[0, 1], M[1, 1], M[2, 1]).GetOrthogonalized(x).GetNormalized();
            return TransformationToCoordinateSystem(x, y, x.Cross(y), keepTranslation ? new Vec3(M[0, 3], M[1, 3], M[2, 3]) : Vec3.Zero);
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

        public bool isAlmostEqual(Matrix4 o, double epsilon = 1e-9) => M.Cast<double>().Zip(o.M.Cast<double>(), (a, b) => Math.Abs(a - b) <= epsilon).All(ok => ok);

        public bool isAlmostEqual_SinglePrecision(Matrix4 o) => isAlmostEqual(o, 1e-5);

        public bool Equals(Matrix4 o) => isAlmostEqual(o, 0);

        public override bool Equals(object obj) => obj is Matrix4 o && Equals(o);

        /// <summary>Splits the matrix into translation, rotation (axis and angle in radians), scaling along the
        /// columns, shearing (xy, xz, yz) and the homogeneous divide.</summary>
        public void GetTransform(out Vec3 translation, out Vec3 rotationAxis, out double rotationAngle, out Vec3 scaling, out Vec3 shearing, out double homogeneousDivide)
        {
            translation = new Vec3(M[0, 3], M[1, 3], M[2, 3]);
            homogeneousDivide = M[3, 3];
            var col0 = new Vec3(M[0, 0], M[1, 0], M[2, 0]);
            var col1 = new Vec3(M[0, 1], M[1, 1], M[2, 1]);
            var col2 = new Vec3(M[0, 2], M[1, 2], M[2, 2]);
            double sx = col0.Length;
            var c0 = col0 * (1 / sx);
            double shxy = c0.Dot(col1);
            col1 = col1 - c0 * shxy;
            double sy = col1.Length;
            var c1 = col1 * (1 / sy);
            double shxz = c0.Dot(col2);
            col2 = col2 - c0 * shxz;
            double shyz = c1.Dot(col2);
            col2 = col2 - c1 * shyz;
            double sz = col2.Length;
            var c2 = col2 * (1 / sz);
            scaling = new Vec3(sx, sy, sz);
            shearing = new Vec3(shxy / sy, shxz / sz, shyz / sz);
            double trace = c0.X + c1.Y + c2.Z;
            rotationAngle = Math.Acos(Math.Clamp((trace - 1) / 2, -1, 1));
            var axis = new Vec3(c1.Z - c2.Y, c2.X - c0.Z, c0.Y - c1.X);
            rotationAxis = axis.Length > 0 ? axis.GetNormalized() : Vec3.Zero;
        }

        public override int GetHashCode() => M.Cast<double>().Aggregate(0, (h, v) => HashCode.Combine(h, v));

        // The matrix mirrored at its diagonal.
        public Matrix4 Transposed
        {
            get
            {
                var t = Identity;
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        t.M[i, j] = M[j, i];
                return t;
            }
        }

        // The rotation part alone (no translation).
        public Matrix4 GetRotationMatrix3()
        {
            var r = Identity;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r.M[i, j] = M[i, j];
            return r;
        }

        public void SetColumn(int column, Vec3 v)
        {
            M[0, column] = v.x;
            M[1, column] = v.y;
            M[2, column] = v.z;
        }

        // Transforms every point of the list in place.
        public void TransformPoints(List<Vec3> points)
        {
            for (int i = 0; i < points.Count; i++)
                points[i] = this * points[i];
        }

        // Column i of the rotation/scale part.
        public Vec3 GetColumn3(int i) => new Vec3(M[0, i], M[1, i], M[2, i]);

        // Scales the three columns of the rotation/scale part to unit length.
        public void NormalizeColumns3()
        {
            for (int i = 0; i < 3; i++)
            {
                Vec3 c = GetColumn3(i);
                double l = c.Length;
                if (l == 0) continue;
                SetColumn(i, c * (1.0 / l));
            }
        }
        // The largest length of the three axis columns (the largest scale the matrix applies).
        public double MaximumScaleFactor
        {
            get
            {
                var m = M;
                return Enumerable.Range(0, 3).Max(c => Math.Sqrt(m[0, c] * m[0, c] + m[1, c] * m[1, c] + m[2, c] * m[2, c]));
            }
        }

        // The largest cosine between two of the three axis columns (0 for an orthogonal matrix); normalized asks for unit axes first.
        public double EstimateNonOrthogonality3(bool normalized)
        {
            var m = M;
            var axes = Enumerable.Range(0, 3).Select(c => new Vec3(m[0, c], m[1, c], m[2, c])).Select(a => normalized ? a.GetNormalized() : a).ToArray();
            return new[] { axes[0].Dot(axes[1]), axes[1].Dot(axes[2]), axes[0].Dot(axes[2]) }.Max(Math.Abs);
        }

        // Every element times the factor.
        public static Matrix4 operator *(Matrix4 a, double f)
        {
            var r = new Matrix4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r.M[i, j] = a.M[i, j] * f;
            return r;
        }
    }
}
