using DentalBaseDotNet;
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls.Tests
{
    public class Issue19Tests
    {
        static (Jaw jaw, ToothPart lower, ToothPart upper) JawWithScans(ToothPartType type)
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
            upper.SetMeshData_Int("ModelAnalysis.Mode", (int)ProstheticModelAnalysisProcessor.ModelAnalyseType.HardPalate);

            // null and true both store on the lower jaw, which holds no mode yet
            Assert.Same(lower, new ProstheticModelAnalysisData(null, jaw, null).ToothPartForStorage);
            Assert.Equal(ProstheticModelAnalysisProcessor.ModelAnalyseType.Undefined, new ProstheticModelAnalysisData(null, jaw, true).Mode);

            var upperData = new ProstheticModelAnalysisData(null, jaw, false);
            Assert.Same(upper, upperData.ToothPartForStorage);
            Assert.Equal(ProstheticModelAnalysisProcessor.ModelAnalyseType.HardPalate, upperData.Mode);
            // the occlusal axis always comes from the lower jaw
            Assert.Equal(new Vec3(0, 0, 1), upperData.AxisOcclusal);
        }

        [Fact]
        public void ModelAnalysisBasicStaticPlaneRunsThroughPremolarAndMolarInOrthognathicMode()
        {
            var (jaw, lower, _) = JawWithScans(ToothPartType.UpperJaw);
            lower.SetMeshData_Int("ModelAnalysis.Mode", (int)ProstheticModelAnalysisProcessor.ModelAnalyseType.OrthognathicModels);
            var data = new ProstheticModelAnalysisData(null, jaw, true)
            {
                FirstPremolarPositionLowerLeft = new Vec3(0, 0, 0),
                MolarPointLowerLeft = new Vec3(20, 0, 0),
            };

            // no occlusal plane yet: no plane
            Assert.Null(data.BasicStaticLowerLeft);

            data.OcclusalPlane = new CPlane(new Vec3(0, 0, 1), 0.0);
            var plane = data.BasicStaticLowerLeft.Value;
            Assert.Equal(new Vec3(0, -1, 0), plane.Normal);
            Assert.Equal(0, plane.SignedDistance(new Vec3(10, 0, 0)), 9);
            // other modes take the tuberculum marker, which is missing here
            lower.SetMeshData_Int("ModelAnalysis.Mode", (int)ProstheticModelAnalysisProcessor.ModelAnalyseType.HardPalate);
            Assert.Null(data.BasicStaticLowerLeft);
        }
    }
}
