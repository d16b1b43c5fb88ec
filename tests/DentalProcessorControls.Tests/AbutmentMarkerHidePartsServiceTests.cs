/*
 * Checks that the hide service hides a scan marker only when the processor on its jaw finds no
 * tooth that still needs it. It runs the service once with the plain processor and once with a
 * subclass that counts every tooth as an abutment. A null scan passed with a null processor must
 * return without throwing.
 */
using DentalData;
using DentalProcessorControls.Services;
using DentalProcessors.Models;

namespace DentalProcessorControls.Tests
{
    public class AbutmentMarkerHidePartsServiceTests
    {
        // A processor that finds the jaw's teeth applicable and counts each as an abutment.
        public class ProcessorWithAbutments : AbutmentMarkerProcessor
        {
            /// <summary>
            /// Sets priority to the number of teeth offered and returns the same list. A one-tooth
            /// jaw therefore yields priority 1 and one applicable tooth.
            /// </summary>
            public override List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, ref int priority)
            {
                priority = tryTeeth.Count;
                return tryTeeth;
            }
        }

        /// <summary>
        /// Builds a jaw with tooth 36 that points back to the jaw. The processor is given that
        /// jaw's own Teeth list, so it sees exactly the teeth the jaw holds.
        /// </summary>
        private static T ProcessorOnJaw<T>() where T : AbutmentMarkerProcessor, new()
        {
            var jaw = new Jaw();
            var tooth = new Tooth(36) { Jaw = jaw };
            jaw.Teeth.Add(tooth);
            return new T { Teeth = jaw.Teeth };
        }

        [Fact]
        public void ScanMarkerIsHiddenOnlyWhenNoToothNeedsItAnyMore()
        {
            var service = new AbutmentMarkerHidePartsService();

            var scan = new ToothPart { Visible = true };
            // With the plain processor the test expects the marker to be switched off.
            service.HideScanMarkerIfNotNeededAnymore(scan, ProcessorOnJaw<AbutmentMarkerProcessor>());
            Assert.False(scan.Visible);

            var neededScan = new ToothPart { Visible = true };
            service.HideScanMarkerIfNotNeededAnymore(neededScan, ProcessorOnJaw<ProcessorWithAbutments>());
            Assert.True(neededScan.Visible);

            // Without a scan there is nothing to hide, and the processor is not asked.
            service.HideScanMarkerIfNotNeededAnymore(null, null);
        }
    }
}
