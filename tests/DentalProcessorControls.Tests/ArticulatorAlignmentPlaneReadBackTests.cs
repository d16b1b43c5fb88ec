/*
 * Checks that an articulator alignment saved onto a jaw's parts is read back relative to where the
 * part sits now, so moving the part after saving moves the alignment with it.
 */
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalProcessorControls;

namespace DentalProcessorControls.Tests
{
    public class ArticulatorAlignmentPlaneReadBackTests
    {
        [Fact]
        public void TheAlignmentPlaneFollowsAPartMovedAfterSaving()
        {
            var jaw = new Jaw();
            var tooth = new Tooth { ToothNumber = 11 };
            tooth.Parts.Add(new ToothPart { Tooth = tooth });
            jaw.Teeth.Add(tooth);
            // Sets the static articulator settings, which stay set for any later test in the same
            // process.
            ArticulatorParameters.Settings = new ArticulatorSettings
            {
                ArticulationPlaneIncisalNeedle = new Vec3(0, 50, 0),
                ArticulationPlaneLegLeft = new Vec3(-40, 0, 0),
                ArticulationPlaneLegRight = new Vec3(40, 0, 0),
            };
            new ArticulatorPlanesTool(new Vec3(-50, -40, 20), new Vec3(50, -40, 20), 12, 3, 4, 5, 6,
                Matrix4.Translation(new Vec3(1, 2, 3)), "Artex", null).SavePlanesData(jaw.AllParts);

            tooth.Parts[0].MatrixToWorld = Matrix4.Translation(new Vec3(5, 0, 0));

            Assert.True(new ArticulatorPlanesTool(jaw, null).GeLastArticulationExtraPlaneFor2DImageBasedAlignmentParams(out _, out _, out _, out Matrix4? alignment));
            // The saved translation (1,2,3) shifted by the part's later move (5,0,0) maps the
            // origin to (6,2,3).
            Assert.Equal(new Vec3(6, 2, 3), alignment.Value * Vec3.Zero);
        }
    }
}
