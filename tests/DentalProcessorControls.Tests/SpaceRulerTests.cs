/*
 * Checks SpaceRulerMeasurement, which derives distances and angles from up to three picked points
 * (start, end and an optional angle center) and steps a click cycle through the points a ruler
 * mode still needs. A value that needs an unset point is expected to come out as NaN rather than
 * throw. The occlusal helpers fill both center points from the start, the end and an axis.
 */
using DentalBaseDotNet;

namespace DentalProcessorControls.Tests
{
    public class SpaceRulerTests
    {
        /// <summary>
        /// Builds a measurement whose points come from PointAt. Leaving center null leaves
        /// AngleCenterInfo null, which is how these tests give a measurement with no center.
        /// </summary>
        private static SpaceRulerMeasurement Measure(Vec3 start, Vec3 end, Vec3? center = null) => new SpaceRulerMeasurement
        {
            StartInfo = SpaceRulerMeasurement.PointAt(start),
            EndInfo = SpaceRulerMeasurement.PointAt(end),
            AngleCenterInfo = center.HasValue ? SpaceRulerMeasurement.PointAt(center.Value) : null,
        };

        [Fact]
        public void DistanceAngleAndCustomPlaneAreMeasuredFromTheSetPointsAndAreNaNWhileOneIsMissing()
        {
            var m = Measure(new Vec3(0, 0, 0), new Vec3(3, 4, 0), new Vec3(0, 2, 0));

            // Distance is the start-to-end length: sqrt(3² + 4²) = 5.
            Assert.Equal(5, m.Distance, 9);
            // The angle is taken at the center. Center-to-start is (0,-2,0) and center-to-end is
            // (3,2,0), so cos = -4 / (2·√13) ≈ -0.5547, about 123.69 degrees.
            Assert.Equal(123.690068, m.Angle, 5);
            // The plane passes through the center, normal to the line from start to center (the y axis here).
            Assert.Equal(2, m.DistanceToCustomPlane, 9);
            // This angle is measured on center-to-end (3,2,0). Its 2 units along the normal
            // against 3 across give atan(2/3) ≈ 33.69 degrees.
            Assert.Equal(33.690068, m.AngleToCustomPlane, 5);
            // This is the end projected on the start-to-center direction, which gives y = 4.
            Assert.Equal(4, m.DistanceAlongDirection, 9);

            var withoutCenter = Measure(new Vec3(0, 0, 0), new Vec3(3, 4, 0));
            Assert.Equal(5, withoutCenter.Distance, 9);
            Assert.True(double.IsNaN(withoutCenter.Angle));
            Assert.True(double.IsNaN(withoutCenter.DistanceToCustomPlane));
            // A default measurement has no points at all, so even Distance is NaN.
            Assert.True(double.IsNaN(new SpaceRulerMeasurement().Distance));
            // A center on the start gives no direction.
            Assert.True(double.IsNaN(Measure(new Vec3(1, 1, 1), new Vec3(3, 4, 0), new Vec3(1, 1, 1)).Angle));
        }

        [Fact]
        public void OcclusalMeasurementSplitsTheLineIntoALegAlongTheAxisAndOneAcrossIt()
        {
            var m = Measure(new Vec3(0, 0, 0), new Vec3(3, 0, 4));
            // The axis has length 2, yet the legs come out as 4 and 3, so only its direction
            // counts.
            Vec3 axis = new Vec3(0, 0, 2);

            m.SetOcclusalCorners(axis);

            // AngleCenter is the start plus the along-axis part of (3,0,4), which is (0,0,4).
            // AngleCenter2 is the start plus the across-axis part, which is (3,0,0).
            Assert.True(m.AngleCenter.isAlmostEqual(new Vec3(0, 0, 4)));
            Assert.True(m.AngleCenter2.isAlmostEqual(new Vec3(3, 0, 0)));
            Assert.Equal(4, m.OcclusalHeight(axis), 9);
            Assert.Equal(3, m.OcclusalHorizontalDistance(axis), 9);

            // Without an end there is no line to split, so the first corner is cleared to null and
            // the second to NaN.
            m.EndInfo = null;
            m.SetOcclusalCorners(axis);
            Assert.Null(m.AngleCenterInfo);
            Assert.True(m.AngleCenter2.isNaN);
        }

        [Fact]
        public void ViewPlaneValuesSplitTheLineIntoDepthAndScreenLength()
        {
            Vec3 d = new Vec3(3, 4, 12);
            Vec3 view = new Vec3(0, 0, -1);

            // The dot product of d with the view direction is -12, and the expected depth is 12.
            // The rest of d, (3,4,0), has length 5.
            Assert.Equal(12, SpaceRulerMeasurement.DepthInView(d, view), 9);
            Assert.Equal(5, SpaceRulerMeasurement.LengthInViewPlane(d, view), 9);
            // (1,0,-1) drops 1 in z over 1 across, which is 45 degrees. A zero vector has no
            // direction and gives NaN.
            Assert.Equal(45, SpaceRulerMeasurement.AngleToXYPlane(new Vec3(1, 0, -1)), 9);
            Assert.True(double.IsNaN(SpaceRulerMeasurement.AngleToXYPlane(Vec3.Zero)));
        }

        [Fact]
        public void EachClickMovesOnToThePointTheModeStillNeeds()
        {
            // These cases pin only the transitions shown, passing the three flags by position. In
            // Distance mode a click goes from start to end and then back to start.
            Assert.Equal(SetPointOption.End, SpaceRulerMeasurement.NextSetPointOption(SetPointOption.Start, SpaceRulerOption.Distance, false, false, false));
            Assert.Equal(SetPointOption.Start, SpaceRulerMeasurement.NextSetPointOption(SetPointOption.End, SpaceRulerOption.Distance, false, false, true));
            // An angle needs its center after the end; once all are set the next click moves the start.
            Assert.Equal(SetPointOption.AngleCenter, SpaceRulerMeasurement.NextSetPointOption(SetPointOption.End, SpaceRulerOption.Angle, true, false, true));
            Assert.Equal(SetPointOption.Start, SpaceRulerMeasurement.NextSetPointOption(SetPointOption.End, SpaceRulerOption.Angle, true, true, true));
            Assert.Equal(SetPointOption.End, SpaceRulerMeasurement.NextSetPointOption(SetPointOption.AngleCenter, SpaceRulerOption.Angle, true, true, false));
            Assert.Equal(SetPointOption.AngleCenter, SpaceRulerMeasurement.NextSetPointOption(SetPointOption.Target, SpaceRulerOption.Distance, true, false, true));
            // One-point modes keep setting their point; lock sets none.
            Assert.Equal(SetPointOption.Start, SpaceRulerMeasurement.NextSetPointOption(SetPointOption.Start, SpaceRulerOption.ObjectSize, false, false, false));
            Assert.Equal(SetPointOption.AngleCenter, SpaceRulerMeasurement.NextSetPointOption(SetPointOption.AngleCenter, SpaceRulerOption.SurfaceAngle, true, true, true));
            // Lock stays Lock whatever the mode.
            Assert.Equal(SetPointOption.Lock, SpaceRulerMeasurement.NextSetPointOption(SetPointOption.Lock, SpaceRulerOption.Angle, true, false, false));
        }
    }
}
