/*
 * Tests how ProstheticModelAnalysisData chooses the tooth part it stores on, reads its mode and
 * occlusal axis, and derives planes and distances from landmarks. JawWithScans builds one lower
 * part on tooth 36 with the occlusal axis pointing +z and one upper part on tooth 26 pointing -z,
 * so each test can tell which jaw a value came from. The mode is read from mesh metadata on the
 * storage part at the moment of use, which is why a later SetMeshData_Int call changes an already
 * built object's results.
 */
using DentalBaseDotNet;
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls.Tests
{
    public class ProstheticModelAnalysisDataTests
    {
        /// <summary>
        /// The parts go straight into Tooth.Parts, and their opposite axes show which jaw supplied
        /// the occlusal axis.
        /// </summary>
        internal static (Jaw jaw, ToothPart lower, ToothPart upper) JawWithScans(ToothPartType type)
        {
            var jaw = new Jaw();
            var lowerTooth = new Tooth(36);
            var upperTooth = new Tooth(26);
            var lower = new ToothPart(type) { IsUpper = false, AxisOcclusal = new Vec3(0, 0, 1) };
            var upper = new ToothPart(type) { IsUpper = true, AxisOcclusal = new Vec3(0, 0, -1) };
            lowerTooth.Parts.Add(lower);
            upperTooth.Parts.Add(upper);
            jaw.Teeth.Add(lowerTooth);
            jaw.Teeth.Add(upperTooth);
            return (jaw, lower, upper);
        }

        [Fact]
        public void ModelAnalysisReadsModeFromTheLowerJawUnlessTheTeethAreUpper()
        {
            var (jaw, lower, upper) = JawWithScans(ToothPartType.PlannedTeethOrDenture);
            // Only the upper part gets a mode, so reading a mode from the lower part yields
            // Undefined.
            upper.SetMeshData_Int("ModelAnalysis.Mode", (int)ProstheticModelAnalysisData.ModelAnalyseType.HardPalate);

            // null and true both store on the lower jaw, which holds no mode yet
            Assert.Same(lower, new ProstheticModelAnalysisData(null, jaw, null).ToothPartForStorage);
            Assert.Equal(ProstheticModelAnalysisData.ModelAnalyseType.Undefined, new ProstheticModelAnalysisData(null, jaw, true).Mode);

            // Passing false as the third argument selects the upper part for storage, and its
            // HardPalate mode is read.
            var upperData = new ProstheticModelAnalysisData(null, jaw, false);
            Assert.Same(upper, upperData.ToothPartForStorage);
            Assert.Equal(ProstheticModelAnalysisData.ModelAnalyseType.HardPalate, upperData.Mode);
            // the occlusal axis always comes from the lower jaw
            Assert.Equal(new Vec3(0, 0, 1), upperData.AxisOcclusal);
        }

        [Fact]
        public void ModelAnalysisBasicStaticPlaneRunsThroughPremolarAndMolarInOrthognathicMode()
        {
            var (jaw, lower, _) = JawWithScans(ToothPartType.UpperJaw);
            lower.SetMeshData_Int("ModelAnalysis.Mode", (int)ProstheticModelAnalysisData.ModelAnalyseType.OrthognathicModels);
            // The premolar sits at the origin and the molar 20 units along x, so the plane must
            // contain the line along x.
            var data = new ProstheticModelAnalysisData(null, jaw, true)
            {
                FirstPremolarPositionLowerLeft = new Vec3(0, 0, 0),
                MolarPointLowerLeft = new Vec3(20, 0, 0),
            };

            // no occlusal plane yet: no plane
            Assert.Null(data.BasicStaticLowerLeft);

            // The occlusal plane is z = 0 with normal +z. The line direction (1,0,0) crossed with
            // (0,0,1) gives the expected normal (0,-1,0), so the plane is vertical through the
            // landmark line.
            data.OcclusalPlane = new CPlane(new Vec3(0, 0, 1), 0.0);
            var plane = data.BasicStaticLowerLeft.Value;
            Assert.Equal(new Vec3(0, -1, 0), plane.Normal);
            // The midpoint (10,0,0) of premolar and molar lies on the plane, with zero distance to
            // 9 digits.
            Assert.Equal(0, plane.SignedDistance(new Vec3(10, 0, 0)), 9);
            // other modes take the tuberculum marker, which is missing here
            lower.SetMeshData_Int("ModelAnalysis.Mode", (int)ProstheticModelAnalysisData.ModelAnalyseType.HardPalate);
            // Switching only the metadata mode on the existing object removes the plane, so the
            // mode is not cached at construction.
            Assert.Null(data.BasicStaticLowerLeft);
        }
        [Fact]
        public void ModelAnalysisDistance1323TakesNoseWidthThenRugaeThenPremolarsInOrthognathicMode()
        {
            // The mode stays Undefined until it is set, and the premolars are 40 apart along x.
            var (jaw, lower, _) = JawWithScans(ToothPartType.UpperJaw);
            var data = new ProstheticModelAnalysisData(null, jaw, true)
            {
                OcclusalPlane = new CPlane(new Vec3(0, 0, 1), 0.0),
                FirstPremolarPositionUpperLeft = new Vec3(-20, 0, 0),
                FirstPremolarPositionUpperRight = new Vec3(20, 0, 0),
            };

            // premolars count only for orthognathic models
            Assert.True(double.IsNaN(data.Distance1323));
            // With the orthognathic mode, the premolar distance of 40 is used as the fallback.
            lower.SetMeshData_Int("ModelAnalysis.Mode", (int)ProstheticModelAnalysisData.ModelAnalyseType.OrthognathicModels);
            Assert.Equal(40, data.Distance1323, 9);

            // the rugae are measured on the occlusal plane, so their height difference drops out
            data.FirstRugaLateralLeft = new Vec3(-15, 0, 3);
            // Projected onto z = 0 the rugae are 30 apart. The full 3D distance would be about
            // 30.6, which the 9 digit check would reject.
            data.FirstRugaLateralRight = new Vec3(15, 0, -3);
            Assert.Equal(30, data.Distance1323, 9);

            // A nose width of 0 is treated as unset, so the rugae value still wins.
            data.NoseWidth = 0;
            Assert.Equal(30, data.Distance1323, 9);
            // A positive nose width replaces both other sources and is returned as given.
            data.NoseWidth = 34;
            Assert.Equal(34, data.Distance1323);
        }

        [Fact]
        public void ModelAnalysisOuterCorrectionNeedsTheTuberculumOnlyWhenSecondMolarsArePlaced()
        {
            // The molar lies 20 units along y from the premolar at the origin, so the expected
            // plane contains the y axis.
            var (jaw, _, _) = JawWithScans(ToothPartType.UpperJaw);
            var data = new ProstheticModelAnalysisData(null, jaw, true)
            {
                OcclusalPlane = new CPlane(new Vec3(0, 0, 1), 0.0),
                FirstPremolarPositionLowerLeft = new Vec3(0, 0, 0),
                MolarPointLowerLeft = new Vec3(0, 20, 0),
            };

            // no tuberculum marker: no plane, and no fall back to the molar point
            Assert.Null(data.OuterCorrectionLowerLeft);

            // Once second molars are not placed, the plane runs through premolar and molar. The
            // direction (0,1,0) crossed with the occlusal normal (0,0,1) gives normal (1,0,0), and
            // the midpoint (0,10,0) lies on it.
            data.PlaceSecondMolar = false;
            var plane = data.OuterCorrectionLowerLeft.Value;
            Assert.Equal(new Vec3(1, 0, 0), plane.Normal);
            Assert.Equal(0, plane.SignedDistance(new Vec3(0, 10, 0)), 9);
        }
    }
}
