using DentalBaseDotNet;

namespace DentalProcessorControls
{
    /// <summary>
    /// Fits one fixed rotation axis to a jaw movement: step i is modelled as a rotation by an angle of its own about
    /// that axis, fitted by least squares to the points moved by the step's transform. The direction is refined by a
    /// pattern search of at most maxIterations steps; the angles and the axis position follow in closed form.
    /// A second axis solver fits what the first axis leaves of each step.
    /// </summary>
    public class JawAxisSolver : IDisposable
    {
        private readonly int maxIterations;
        private List<Matrix4> movements;
        private List<Vec3> points;
        private List<List<Vec3>> inputPoints;
        private Vec3 axisDirection, axisPosition;
        private double[] angles;
        private double rmsError;
        private OBox3 bbox;
        private JawAxisSolver secondSolver;

        public JawAxisSolver(int maxIterations, List<Matrix4> movements, List<Vec3> points)
        {
            this.maxIterations = maxIterations;
            this.movements = movements;
            this.points = points;
            inputPoints = movements.Select(m => points.Select(p => m * p).ToList()).ToList();
            Solve();
        }

        public Vec3 getAxisDirection() => axisDirection;
        public Vec3 getAxisPosition() => axisPosition;
        public Vec3 getAxisDirection2() => secondSolver.axisDirection;
        public Vec3 getAxisPosition2() => secondSolver.axisPosition;
        public bool isSecondAxisSolverAdded() => secondSolver != null;
        public IEnumerable<Vec3> getInputPoints(int step) => inputPoints[step];
        public double getMinAngle() => angles.Length == 0 ? 0 : angles.Min() * 180 / Math.PI;
        public double getMaxAngle() => angles.Length == 0 ? 0 : angles.Max() * 180 / Math.PI;

        /// <summary>Root mean square distance between the modelled and the moved points, with the second axis if added.</summary>
        public double getRmsError()
        {
            if (secondSolver == null) return rmsError;
            var d = Enumerable.Range(0, movements.Count).SelectMany(i => getModeledPoints(i).Zip(inputPoints[i], (a, b) => a.distanceTo(b)));
            return Math.Sqrt(d.Select(x => x * x).DefaultIfEmpty(0).Average());
        }

        public Matrix4 getModeledTransformation(int step)
        {
            var m = Matrix4.Rotation(axisDirection, angles[step], axisPosition);
            return secondSolver == null ? m : m * secondSolver.getModeledTransformation(step);
        }

        public List<Vec3> getModeledPoints(int step)
        {
            var m = getModeledTransformation(step);
            return points.Select(p => m * p).ToList();
        }

        public void setBboxMarkers(OBox3 box)
        {
            bbox = box;
            if (secondSolver != null) secondSolver.bbox = box;
        }

        /// <summary>The span of the box along the (second) axis, measured from the axis position.</summary>
        public void getLengthFactors(ref double lowest, ref double highest, bool secondAxis)
        {
            var s = secondAxis ? secondSolver : this;
            if (bbox == null) return;
            bbox.GetSpan(s.axisDirection, out lowest, out highest, s.axisPosition);
        }

        /// <summary>Fits a second axis to the motion the first axis leaves of each step (first model inverted, then the step).</summary>
        public void addSecondAxisSolver()
        {
            var rest = movements.Select((m, i) => Matrix4.Rotation(axisDirection, angles[i], axisPosition).Inverse() * m).ToList();
            secondSolver = new JawAxisSolver(maxIterations, rest, points) { bbox = bbox };
        }

        public void Dispose()
        {
            secondSolver?.Dispose();
            secondSolver = null;
            movements = new List<Matrix4>();
            inputPoints = new List<List<Vec3>>();
        }

        private void Solve()
        {
            var d = InitialDirection();
            double rms = Fit(d, out var ang, out var pos);
            double step = 0.1;
            for (int it = 0; it < maxIterations && step > 1e-10; it++)
            {
                var e1 = (Math.Abs(d.x) < 0.9 ? Vec3.AxisX : Vec3.AxisY).GetOrthogonalized(d).GetNormalized();
                var e2 = d.Cross(e1);
                bool improved = false;
                foreach (var e in new[] { e1, -e1, e2, -e2 })
                {
                    var c = (d + e * step).GetNormalized();
                    double r = Fit(c, out var a, out var p);
                    if (r < rms - 1e-15) { rms = r; d = c; ang = a; pos = p; improved = true; }
                }
                if (!improved) step /= 2;
            }
            axisDirection = d;
            angles = ang;
            axisPosition = pos;
            rmsError = rms;
        }

        /// <summary>The sum of the steps' rotation axes, each weighted by the sine of its angle; the X axis when no step rotates.</summary>
        private Vec3 InitialDirection()
        {
            var sum = Vec3.Zero;
            foreach (var m in movements)
            {
                var v = new Vec3(m.M[2, 1] - m.M[1, 2], m.M[0, 2] - m.M[2, 0], m.M[1, 0] - m.M[0, 1]);
                sum += sum.Dot(v) < 0 ? -v : v;
            }
            return sum.Length < 1e-12 ? Vec3.AxisX : sum.GetNormalized();
        }

        /// <summary>For a direction: each step's angle, the axis position nearest the points' centre, and the RMS error.</summary>
        private double Fit(Vec3 d, out double[] ang, out Vec3 pos)
        {
            int n = movements.Count;
            ang = new double[n];
            var pc = Centroid(points);
            // The position along the axis is free: it is tied to the points' centre, and a tiny pull towards that
            // centre keeps the equations solvable when no step rotates.
            var lhs = new double[3, 3];
            var rhs = new double[3];
            for (int k = 0; k < 3; k++)
                for (int l = 0; l < 3; l++)
                {
                    double m = d[k] * d[l] + (k == l ? 1e-9 : 0);
                    lhs[k, l] += m;
                    rhs[k] += m * pc[l];
                }
            for (int i = 0; i < n; i++)
            {
                var tc = Centroid(inputPoints[i]);
                double s = 0, c = 0;
                for (int j = 0; j < points.Count; j++)
                {
                    var u = (points[j] - pc).GetOrthogonalized(d);
                    var v = (inputPoints[i][j] - tc).GetOrthogonalized(d);
                    s += d.Dot(u.Cross(v));
                    c += u.Dot(v);
                }
                ang[i] = Math.Atan2(s, c);
                // (I - R) pos = tc - R pc for a rotation R about an axis through pos.
                var r = Matrix4.Rotation(d, ang[i]);
                var a = new double[3, 3];
                for (int k = 0; k < 3; k++)
                    for (int l = 0; l < 3; l++)
                        a[k, l] = (k == l ? 1 : 0) - r.M[k, l];
                var b = tc - r * pc;
                for (int k = 0; k < 3; k++)
                    for (int l = 0; l < 3; l++)
                    {
                        for (int m = 0; m < 3; m++) lhs[k, l] += a[m, k] * a[m, l];
                        rhs[k] += a[l, k] * b[l];
                    }
            }
            pos = Solve3(lhs, rhs);
            double sq = 0;
            for (int i = 0; i < n; i++)
            {
                var m = Matrix4.Rotation(d, ang[i], pos);
                for (int j = 0; j < points.Count; j++)
                    sq += Math.Pow((m * points[j]).distanceTo(inputPoints[i][j]), 2);
            }
            return n * points.Count == 0 ? 0 : Math.Sqrt(sq / (n * points.Count));
        }

        private static Vec3 Centroid(List<Vec3> p) => p.Count == 0 ? Vec3.Zero : p.Aggregate(Vec3.Zero, (a, b) => a + b) * (1.0 / p.Count);

        private static Vec3 Solve3(double[,] a, double[] b)
        {
            var m = Matrix4.Identity;
            for (int k = 0; k < 3; k++)
                for (int l = 0; l < 3; l++)
                    m.M[k, l] = a[k, l];
            return m.Inverse().MultDirMatrix(new Vec3(b[0], b[1], b[2]));
        }
    }
}
