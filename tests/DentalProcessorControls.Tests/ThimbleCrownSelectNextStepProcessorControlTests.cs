/*
 * Checks that the thimble crown step offers only thimble crown teeth that have no entry in the
 * static PrereducedThimbleCrowns map.
 */
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls.Tests
{
    public class ThimbleCrownSelectNextStepProcessorControlTests
    {
        [Fact]
        public void ThimbleCrownDesignIsOfferedForThimbleCrownTeethWhoseCrownIsNotLoaded()
        {
            var jaw = new Jaw();
            var toDesign = new Tooth(21) { ReconstructionType = ReconstructionType.ThimbleCrownForAbutmentTi };
            var loaded = new Tooth(22) { ReconstructionType = ReconstructionType.ThimbleCrown };
            jaw.Teeth.AddRange(new[] { toDesign, loaded, new Tooth(23) { ReconstructionType = ReconstructionType.Prosthesis } });
            // Tooth 22 counts as loaded through this static map, and tooth 23 is not a thimble
            // crown, so only tooth 21 remains.
            LoadToothmodelProcessor.PrereducedThimbleCrowns[loaded] = new ToothPart(ToothPartType.ThimbleCrownSimple);
            try
            {
                Assert.Equal(new[] { toDesign }, ThimbleCrownSelectNextStepProcessorControl.ThimbleCrownTeethToDesign(jaw));
            }
            finally
            {
                // The map is static, so the entry is removed even when the assert fails.
                LoadToothmodelProcessor.PrereducedThimbleCrowns.Remove(loaded);
            }
        }
    }
}
