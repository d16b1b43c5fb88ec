/*
 * Tests the raised bite service. It moves the jaw the articulator moves by the intersection depth,
 * so that the jaws no longer overlap, records that it did so, and undoes the move on revert. Each
 * part's height is the z of its world origin, and every test starts from new parts at height 0.
 */
using DentalBaseDotNet;
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls.Tests
{
    public class ArticulatorProcessorControlTests
    {
        // A jaw with an upper and a lower tooth, one part each.
        private static (Jaw jaw, ToothPart upper, ToothPart lower) TwoJaws()
        {
            var jaw = new Jaw();
            // Adds a new tooth to the captured jaw with a single crown part, marked upper or lower
            // through IsUpper.
            ToothPart Part(int number, bool upper)
            {
                var tooth = new Tooth(number);
                jaw.Teeth.Add(tooth);
                var part = new ToothPart(ToothPartType.Crown) { IsUpper = upper };
                tooth.AddPart(part);
                return part;
            }
            return (jaw, Part(16, true), Part(46, false));
        }

        /// <summary>
        /// World z of the part's local origin, which shows how far the part has been shifted
        /// vertically.
        /// </summary>
        private static double Height(ToothPart part) => (part.MatrixToWorld * Vec3.Zero).z;

        [Fact]
        public void ARaisedBiteLiftsTheMovingJawOutOfTheIntersectionAndRevertingPutsItBack()
        {
            var (jaw, upper, lower) = TwoJaws();
            // A negative JawGap is the overlap. With the lower jaw moving, -0.4 should take the
            // lower part to z = -0.4.
            var processor = new ArticulatorProcessor { JawGap = -0.4 };
            processor.setMoveLowerJaw(true);
            var service = new ArticulatorRaisedBiteService(jaw, null);

            Assert.True(service.ApplyRaisedBite(processor, true));

            // the lower jaw moves down by the intersection depth, the upper one stays
            Assert.True(service.IsRaisedBiteApplied());
            Assert.Equal(-0.4, Height(lower), 9);
            Assert.Equal(0, Height(upper), 9);

            service.RevertRaisedBite();
            Assert.False(service.IsRaisedBiteApplied());
            Assert.Equal(0, Height(lower), 9);
        }

        [Fact]
        public void TheBiteIsRaisedOnlyOnceAndOnlyWhenTheJawsIntersect()
        {
            var (jaw, upper, lower) = TwoJaws();
            var service = new ArticulatorRaisedBiteService(jaw, null);

            // A positive gap of 0.2 means the jaws do not intersect, so nothing moves and no
            // raised bite is recorded.
            Assert.False(service.ApplyRaisedBite(new ArticulatorProcessor { JawGap = 0.2 }, true));
            Assert.False(service.IsRaisedBiteApplied());

            // the upper jaw moves up when the articulator moves it
            var processor = new ArticulatorProcessor { JawGap = -0.3 };
            // With the upper jaw moving, the same kind of overlap lifts the upper part up by 0.3
            // instead.
            processor.setMoveLowerJaw(false);
            Assert.True(service.ApplyRaisedBite(processor, true));
            // A second apply while one is active returns false and moves nothing. The upper part
            // therefore stays at 0.3, not 0.6.
            Assert.False(service.ApplyRaisedBite(processor, true));
            Assert.Equal(0.3, Height(upper), 9);
            Assert.Equal(0, Height(lower), 9);
        }

        [Fact]
        public void RevertingOnDemandClearsTheArticulatorResultsOnlyOfARaisedBite()
        {
            var (jaw, _, lower) = TwoJaws();
            var service = new ArticulatorRaisedBiteService(jaw, null);
            jaw.SetArticulatorResult(ArticulatorMovementType.Protrusion, new ArticulatorResult());

            // With no raised bite applied, the existing protrusion result survives the call.
            service.RevertRaisedBiteAndClearArticulatorResultsOnDemand(false, false);
            Assert.Single(jaw.ArticulatorResults);

            // Once a raised bite has been applied, the same call both reverts it and empties the
            // articulator results.
            service.ApplyRaisedBite(new ArticulatorProcessor { JawGap = -0.5 }, true);
            service.RevertRaisedBiteAndClearArticulatorResultsOnDemand(false, false);
            Assert.Empty(jaw.ArticulatorResults);
            Assert.Equal(0, Height(lower), 9);
        }
    }
}
