/*
 * Tests the round trip of a prosthetic model analysis through tooth part mesh metadata, and the
 * removal of a previous analysis. StoreToMeshMetaData writes the values to the storage part. A
 * second analysis object built on the same jaw then reads them back with RestoreFromMeshMetaData,
 * so the two objects share only that metadata. DiscardPreviousAnalysis clears the analysis keys
 * from the given parts and leaves other keys alone.
 */
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls.Tests
{
    public class ProstheticModelAnalysisProcessorControlTests
    {
        [Fact]
        public void AcceptedAnalysisIsWhatTheNextStepRestores()
        {
            var (jaw, lower, _) = ProstheticModelAnalysisDataTests.JawWithScans(ToothPartType.UpperJaw);
            // The analysis mixes valid planes, a NaN plane, set and unset landmarks, a setup line
            // and a nose width, so each storage case is covered once.
            var analysis = new ProstheticModelAnalysisData(null, jaw, true)
            {
                OcclusalPlane = new CPlane(new Vec3(0, 0, 1), 2.0),
                RapheMedianPlaneUpperJaw = new CPlane(new Vec3(1, 0, 0), new Vec3(3, 5, 1)),
                LabialSurfacesLimitLowerJaw = CPlane.NaN,
                FirstPremolarPositionLowerLeft = new Vec3(-12, 8, 1),
                MolarPointLowerRight = new Vec3(20, -15, 0.5),
                FinalSetupLineLowerLeft = new CPlane(new Vec3(0, 1, 0), -4.0),
                NoseWidth = 33,
            };

            // The true argument makes the lower jaw part the storage target. The restore below
            // reads from the same part.
            analysis.StoreToMeshMetaData(analysis.ToothPartForStorage);
            var restored = new ProstheticModelAnalysisData(null, jaw, true);
            restored.RestoreFromMeshMetaData();

            Assert.Same(lower, analysis.ToothPartForStorage);
            // Planes are compared at single precision, so the stored form may lose double
            // precision.
            Assert.True(restored.OcclusalPlane.Value.IsEqual_SinglePrecision(analysis.OcclusalPlane.Value));
            Assert.True(restored.RapheMedianPlaneUpperJaw.Value.IsEqual_SinglePrecision(analysis.RapheMedianPlaneUpperJaw.Value));
            Assert.True(restored.FinalSetupLineLowerLeft.Value.IsEqual_SinglePrecision(analysis.FinalSetupLineLowerLeft.Value));
            Assert.Equal(analysis.FirstPremolarPositionLowerLeft, restored.FirstPremolarPositionLowerLeft);
            Assert.Equal(analysis.MolarPointLowerRight, restored.MolarPointLowerRight);
            Assert.Equal(33, restored.NoseWidth);
            // an invalid plane and landmarks never set are not stored
            Assert.Null(restored.LabialSurfacesLimitLowerJaw);
            Assert.Null(restored.FirstPremolarPositionLowerRight);
            Assert.Null(restored.RapheMedianPlaneLowerJaw);
        }

        [Fact]
        public void DiscardingThePreviousAnalysisKeepsTheOtherMetaData()
        {
            // The lower part holds two ModelAnalysis keys and one BitePlate key, and the upper
            // part holds only a ModelAnalysis key.
            var (_, lower, upper) = ProstheticModelAnalysisDataTests.JawWithScans(ToothPartType.UpperJaw);
            lower.SetMeshData_Point("ModelAnalysis.LingualFrenulum", new Vec3(1, 2, 3));
            lower.SetMeshData_Int("ModelAnalysis.Mode", (int)ProstheticModelAnalysisData.ModelAnalyseType.SingleArch);
            lower.SetMeshData_Int("BitePlate.Height", 4);
            upper.SetMeshData_Double("ModelAnalysis.NoseWidth", 30);

            // Every key starting with "ModelAnalysis." is removed from both parts, so only the
            // BitePlate height survives, and the upper part ends up with no keys.
            ProstheticModelAnalysisData.DiscardPreviousAnalysis(new[] { lower, upper });

            Assert.Equal(new[] { "BitePlate.Height" }, lower.GetMeshDataKeys());
            Assert.Empty(upper.GetMeshDataKeys());
        }
    }
}
