using DentalBaseDotNet;
using DentalProcessorControls;

public class JawAxisSolverTests
{
    private static readonly List<Vec3> Points = new() { new(-25, 5, 0), new(25, 5, 0), new(0, 40, -5), new(0, 20, 10) };

    /// <summary>
    /// Rotations spread evenly from 0 to maxDeg degrees about dir through at. With 12 steps and 15
    /// degrees, step i turns 15·i/11 degrees. steps must be at least 2.
    /// </summary>
    private static List<Matrix4> Hinge(Vec3 dir, Vec3 at, int steps, double maxDeg) =>
        Enumerable.Range(0, steps).Select(i => Matrix4.Rotation(dir, maxDeg * i / (steps - 1) * Math.PI / 180, at)).ToList();

    [Fact]
    public void FindsTheHingeAxisOfAPureRotation()
    {
        var dir = new Vec3(1, 0.1, 0).GetNormalized();
        var at = new Vec3(0, -10, -90);
        var moves = Hinge(dir, at, 12, 15);
        using var solver = new JawAxisSolver(300, moves, Points);

        // Abs, because the direction may come back reversed.
        Assert.True(Math.Abs(solver.getAxisDirection().Dot(dir)) > 1 - 1e-8);
        // The axis point may lie anywhere along the axis, so only its offset across dir is
        // checked.
        Assert.True((solver.getAxisPosition() - at).GetOrthogonalized(dir).Length < 1e-5);
        Assert.True(solver.getRmsError() < 1e-5);
        Assert.Equal(0, solver.getMinAngle(), 6);
        Assert.Equal(15, solver.getMaxAngle(), 6);
        Assert.Equal(moves[7] * Points[2], solver.getModeledPoints(7)[2], new Vec3Close());
        Assert.Equal(moves[7] * Points[2], solver.getInputPoints(7).ElementAt(2), new Vec3Close());

        // The axis spans the box measured from the axis position.
        solver.setBboxMarkers(new OBox3(new Vec3(30, 0, 0), new Vec3(0, 2, 0), new Vec3(0, 0, 2)) { Center = at + new Vec3(5, 0, 0) });
        double lo = 0, hi = 0;
        solver.getLengthFactors(ref lo, ref hi, false);
        Assert.True(hi - lo > 60 && hi - lo < 65);
    }

    [Fact]
    public void WithoutRotationTheErrorIsTheTranslation()
    {
        var moves = Enumerable.Range(0, 5).Select(i => Matrix4.Translation(new Vec3(0, 0, i))).ToList();
        using var solver = new JawAxisSolver(300, moves, Points);

        Assert.Equal(Vec3.AxisX, solver.getAxisDirection());
        Assert.Equal(0, solver.getMaxAngle(), 9);
        // Frame i is shifted i along Z, so the RMS error is sqrt(30/5) = sqrt(6), about 2.449.
        Assert.Equal(Math.Sqrt((0 + 1 + 4 + 9 + 16) / 5.0), solver.getRmsError(), 6);
    }

    [Fact]
    public void SecondAxisTakesUpWhatTheFirstLeaves()
    {
        var a = Hinge(Vec3.AxisX, new Vec3(0, 0, -90), 10, 12);
        var b = Hinge(Vec3.AxisZ, new Vec3(30, 0, -80), 10, 6);
        // Each frame composes both hinges, so no single axis fits exactly and the first error
        // stays above 0.01.
        var moves = a.Zip(b, (x, y) => x * y).ToList();
        using var solver = new JawAxisSolver(300, moves, Points);
        double first = solver.getRmsError();
        Assert.False(solver.isSecondAxisSolverAdded());

        solver.addSecondAxisSolver();

        Assert.True(solver.isSecondAxisSolverAdded());
        Assert.True(first > 0.01);
        Assert.True(solver.getRmsError() < first / 2);
        Assert.Equal(solver.getModeledTransformation(4) * Points[0], solver.getModeledPoints(4)[0], new Vec3Close());
    }

    private class Vec3Close : IEqualityComparer<Vec3>
    {
        public bool Equals(Vec3 a, Vec3 b) => a.distanceTo(b) < 1e-5;
        /// <summary>
        /// A tolerance equality can't hash consistently, so every value hashes to 0 and Equals
        /// decides.
        /// </summary>
        public int GetHashCode(Vec3 v) => 0;
    }
}
