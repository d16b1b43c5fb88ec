/*
 * Tests the jaw-movement projection helpers. GetTracks moves each named lower-jaw point by every
 * step's Lower matrix and drops points that are NaN. FitIntoArea returns a function that maps a
 * track's 3D points to 2D coordinates centred in an area. A tracked point's color depends only on
 * its name.
 */
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls.Tests
{
    public class JawMovementPathProjectionTests
    {
        [Fact]
        public void PathOverviewTracksTheLowerJawPointsAndFitsThemCentered()
        {
            // The NaN point cannot be tracked, so only "incisal" should come back from GetTracks.
            var path = new JawMovementPath { TrackedPointsLower = new() { ["incisal"] = new Vec3(0, 0, 0), ["broken"] = Vec3.NaN } };
            for (int i = 0; i < 3; i++)
            {
                // Step i translates by (2i, 0, −i), so in step 2 the incisal point is at (4, 0,
                // −2).
                path.Steps.Add(new JawMovementPath.Step { Lower = Matrix4.Translation(new Vec3(2 * i, 0, -i)) });
            }

            var tracks = JawMovementPathWPFProjection.GetTracks(path);
            // The area is 100 by 50 with a margin of 5 on each side, which leaves 40 in height,
            // and its centre is (50, 25).
            var fit = JawMovementPathWPFProjection.FitIntoArea(tracks["incisal"], 100, 50, 5);

            Assert.Equal(new[] { "incisal" }, tracks.Keys);
            Assert.Equal(new Vec3(4, 0, -2), tracks["incisal"][2]);
            // x spans 4, z spans 2: the height limits the scale to 40 / 2 = 20; z grows upwards.
            Assert.Equal((50 - 2 * 20.0, 25 - 1 * 20.0), fit(tracks["incisal"][0]));
            Assert.Equal((50 + 2 * 20.0, 25 + 1 * 20.0), fit(tracks["incisal"][2]));
        }

        [Fact]
        public void ATrackedPointKeepsItsColorAcrossScenes()
        {
            Assert.Equal(JawMovementPathWPFProjection.GetColorForName("condyle left", null),
                JawMovementPathWPFProjection.GetColorForName("condyle left", new Scene()));
        }
    }
}
