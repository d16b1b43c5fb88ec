/*
 * Tests for the smile-design helper placement scheme and feature detection. One test reads a
 * scheme from XML with XmlSerializer and checks that each step element becomes its own step type.
 * Others build schemes of named reference points through SchemeWithPoints to check point lookup,
 * averaging and which input set a placement picks. The last tests check the alignment matrix, a
 * detection context with no photo, and image scaling when no eyes were found. Each test builds its
 * own objects, so none depends on another's state or on the order they run in.
 */
using System.Collections.Generic;
using System.IO;
using DentalBaseDotNet;
using DentalData;
using DentalData.SmileDesign;
using DentalData.SmileDesign.FeatureDetection;
using DentalProcessorControls.SmileDesign;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;
using InputVector = DentalProcessorControls.SmileDesign.HelperPlacement.InputSet.InputVector;

namespace DentalProcessorControls.Tests
{
    public class SmileDesignViewTests
    {
        /// <summary>
        /// The scheme holds four steps in document order. The horizontal placement has one input
        /// vector whose Sum adds the reference points' center to a view vector with y of 2.
        /// </summary>
        private const string SchemeXml = @"<?xml version=""1.0""?>
<HelperPlacementScheme xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <Steps>
    <OrientationLock><Name>Lock</Name><Active>true</Active></OrientationLock>
    <EyeDetection><Name>Eyes</Name><LeftEyeColor>L</LeftEyeColor><RightEyeColor>R</RightEyeColor></EyeDetection>
    <ReferencePointInput><Name>Left Eye</Name><Condition>ManualEyeInput</Condition><Color>L</Color></ReferencePointInput>
    <HelperPlacement>
      <Name>Horizontal</Name>
      <Type>HelperPlaneHorizontal</Type>
      <InputSetOptions>
        <InputSet>
          <InputSetVectors>
            <InputVector><Target>origin</Target><Sum><ReferencePointsCenter /><ViewVector x=""0"" y=""2"" /></Sum></InputVector>
          </InputSetVectors>
        </InputSet>
      </InputSetOptions>
    </HelperPlacement>
  </Steps>
</HelperPlacementScheme>";

        [Fact]
        public void HelperPlacementScheme_ReadsEachStepElementAsItsStepType()
        {
            // The scheme file is read with this serializer (HelperPlacementScheme.Load).
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(HelperPlacementScheme));
            // Reading from a StringReader keeps the test free of any file on disk.
            var scheme = (HelperPlacementScheme)serializer.Deserialize(new StringReader(SchemeXml));

            // Assert.Collection needs exactly these four steps in this order: the lock is read as
            // active, the eye detection keeps its type, the reference point input carries its
            // Condition, and the placement carries its Type.
            Assert.Collection(scheme.Steps,
                s => Assert.True(((HelperPlacementScheme.OrientationLock)s).Active),
                s => Assert.IsType<HelperPlacementScheme.EyeDetection>(s),
                s => Assert.Equal("ManualEyeInput", s.Condition),
                s => Assert.Equal("HelperPlaneHorizontal", ((HelperPlacement)s).Type));
            // Index 3 is the HelperPlacement step, and its Sum holds two elements of different
            // types, so the list keeps each child element's own type.
            var sum = ((HelperPlacement)scheme.Steps[3]).InputSetOptions[0].InputSetVectors[0].Sum;
            Assert.IsType<InputVector.ReferencePointsCenter>(sum[0]);
            Assert.Equal(2, ((InputVector.ViewVector)sum[1]).y);
        }

        /// <summary>
        /// Both reference lists are set to empty lists before any point is added, and points are
        /// added in argument order, each as a SphereMarker at the given location.
        /// </summary>
        private static HelperPlacementScheme SchemeWithPoints(params (string Name, Vec3 Location)[] points)
        {
            var scheme = new HelperPlacementScheme { ReferencePoints = new List<Marker>(), ReferencePointNames = new List<string>() };
            foreach (var (name, location) in points)
                scheme.AddReferencePoint(name, new SphereMarker(null, location, System.Drawing.Color.Red));
            return scheme;
        }

        [Fact]
        public void HelperPlacementScheme_ReferencePoints_FirstOfANameWinsAndUnknownIsNaN()
        {
            // Two points share the name A, so the lookup gives the first one, at the origin, while
            // the average uses both: ((0+2)/2, (0+4)/2, (0+6)/2) = (1, 2, 3).
            var scheme = SchemeWithPoints(("A", new Vec3(0, 0, 0)), ("A", new Vec3(2, 4, 6)));

            Assert.Equal(new Vec3(0, 0, 0), scheme.GetReferencePoint("A"));
            // A name with no point gives a NaN vector instead of throwing.
            Assert.True(scheme.GetReferencePoint("B").isNaN);
            Assert.Equal(new Vec3(1, 2, 3), scheme.GetReferencePointsAvg());
        }

        [Fact]
        public void HelperPlacement_TakesTheFirstInputSetWhoseVectorsAllResolve()
        {
            // Only Left Eye and Right Mouth exist, so any set that needs Right Eye cannot resolve.
            var scheme = SchemeWithPoints(("Left Eye", new Vec3(10, 0, 0)), ("Right Mouth", new Vec3(2, 4, 0)));
            var missing = new HelperPlacement.InputSet
            {
                InputSetVectors = new List<InputVector> { new InputVector { Target = "origin", Sum = new List<InputVector.SumElement> { new InputVector.ReferencePoint { name = "Right Eye" } } } }
            };
            var present = new HelperPlacement.InputSet
            {
                InputSetVectors = new List<InputVector>
                {
                    new InputVector { Target = "origin", Sum = new List<InputVector.SumElement> { new InputVector.ReferencePoint { name = "Left Eye" }, new InputVector.ReferencePointsCenter() } },
                    new InputVector { Target = "direction", Sum = new List<InputVector.SumElement>() }
                }
            };
            // missing comes first, so present is chosen only because missing fails to resolve.
            var placement = new HelperPlacement { InputSetOptions = new List<HelperPlacement.InputSet> { missing, present } };

            Dictionary<string, Vec3> vectors = placement.GetInputVectors(scheme);

            // origin is Left Eye (10,0,0) plus the center of both points ((10+2)/2, (0+4)/2, 0) =
            // (6,2,0), giving (16,2,0). The empty Sum of direction gives the zero vector.
            Assert.Equal(new Vec3(16, 2, 0), vectors["origin"]);
            Assert.Equal(Vec3.Zero, vectors["direction"]);
            // When no set resolves, the result is null.
            Assert.Null(new HelperPlacement { InputSetOptions = new List<HelperPlacement.InputSet> { missing } }.GetInputVectors(scheme));
        }

        [Fact]
        public void DetectionContext_AlignmentMapsTheRetractedMouthCornersOntoTheSmilePhotos()
        {
            // The first two points are the mouth corners and the last two their targets. The
            // corners lie 10 apart along x and the targets 20 apart along y, so the matrix must
            // rotate and scale as well as translate.
            Matrix4 m = DetectionContext.GetAlignmentMatrix(new Vec3(0, 0, 0), new Vec3(10, 0, 0), new Vec3(5, 5, 0), new Vec3(5, 25, 0));

            Vec3 left = m * new Vec3(0, 0, 0);
            Vec3 right = m * new Vec3(10, 0, 0);
            Assert.True((left - new Vec3(5, 5, 0)).Length < 1e-9);
            Assert.True((right - new Vec3(5, 25, 0)).Length < 1e-9);
            // Two coincident corners give no direction to align, so the call throws
            // ImageFeatureException.
            Assert.Throws<ImageFeatureException>(() => DetectionContext.GetAlignmentMatrix(Vec3.Zero, Vec3.Zero, Vec3.Zero, Vec3.AxisX));
        }

        [Fact]
        public void DetectionContext_WithoutAPhotoFindsNoFeatures()
        {
            // Both photo providers return null, so there is no image to detect features in.
            var context = new DetectionContext(new FaceFeatureDetector(), () => null, () => null);

            // Without a photo, both the alignment and the eye lookup throw ImageFeatureException
            // instead of returning a default.
            Assert.Throws<ImageFeatureException>(() => context.GetAlignmentMatrix());
            Assert.Throws<ImageFeatureException>(() => context.GetLeftEye());
        }

        [Fact]
        public void ScaleImages_WithoutDetectedEyes_LeavesTheImagesInPlace()
        {
            var smile = new Image2DPart();

            // With NaN eye positions, the smile image's MatrixToWorld stays at identity.
            ImagesPageViewModel.ScaleImages(Vec3.NaN, Vec3.NaN, smile, null);

            Assert.Equal(Matrix4.Identity, smile.MatrixToWorld);
        }
    }
}
