using DentalBaseDotNet;
using DentalData;
using DentalProcessorControls.BiteOpening.Models;
using DentalProcessorControls.BiteOpening.Services;

namespace DentalProcessorControls.Tests
{
    public class Issue25Tests
    {
        static Vec3 Origin(ToothPart p) => p.MatrixToWorld * new Vec3(0, 0, 0);

        [Fact]
        public void BiteOpeningTranslationMovesUpperAndLowerJawOppositeByTheChange()
        {
            var service = new BiteOpeningService();
            var upper = new ToothPart();
            var lower = new ToothPart();
            var normal = new Vec3(0, 0, 1);

            Assert.Equal(5, service.OpenBiteWithTranslation(new List<ToothPart> { upper }, normal, 5, 2, true));
            Assert.Equal(5, service.OpenBiteWithTranslation(new List<ToothPart> { lower }, normal, 5, 2, false));

            Assert.Equal(3, Origin(upper).Z, 9);
            Assert.Equal(-3, Origin(lower).Z, 9);
        }

        [Fact]
        public void BiteOpeningRotationTurnsAroundTheAxisShiftedByTheTranslation()
        {
            var service = new BiteOpeningService();
            var part = new ToothPart();
            var axis = new RotationAxisModel(new Vec3(0, 0, 1), new Vec3(1, 0, 0));

            // pivot (0,0,1) - (0,0,1)*1 = origin, so the part's origin stays put; 90° about X turns Y into Z
            Assert.Equal(90, service.OpenBiteWithRotation(new List<ToothPart> { part }, new Vec3(0, 0, 1), axis, 90, 0, 1, true));
            Assert.Equal(0, Origin(part).Length, 9);
            var y = part.MatrixToWorld * new Vec3(0, 1, 0);
            Assert.Equal(1, y.Z, 9);
        }

        [Fact]
        public void BiteOpeningRejectsInvalidValuesButIgnoresEmptyParts()
        {
            var service = new BiteOpeningService();
            var parts = new List<ToothPart> { new ToothPart() };
            Assert.Throws<ArgumentException>(() => service.OpenBiteWithTranslation(parts, new Vec3(0, 0, 1), double.NaN, 0, true));
            Assert.Throws<ArgumentNullException>(() => service.OpenBiteWithRotation(parts, new Vec3(0, 0, 1), null, 1, 0, 0, true));
            Assert.Equal(4, service.OpenBiteWithRotation(new List<ToothPart>(), new Vec3(0, 0, 1), null, 4, 0, 0, true));
        }

        [Fact]
        public void RotationAxisCloneTransformedMovesLocationButNotDirection()
        {
            var axis = new RotationAxisModel(new Vec3(1, 0, 0), new Vec3(0, 1, 0));
            var clone = axis.CloneTransformed(Matrix4.Translation(new Vec3(0, 0, 5)));
            Assert.Equal(new Vec3(1, 0, 5), clone.Location);
            Assert.Equal(new Vec3(0, 1, 0), clone.Direction);
        }
    }
}

namespace DentalProcessorControls.Tests
{
    using DentalProcessorControls.ProstheticPlaneRegistrationDevice;
    using DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice;

    public class Issue25DeviceTests
    {
        static ProstheticPlaneRegistrationDeviceModel Device() => new()
        {
            Name = "fork",
            MatrixToWorld = Matrix4.Translation(new Vec3(1, 2, 3)),
            CurrentAngleBPInDeg = 4,
            CurrentAngleCEInDeg = 5,
            RotationAxisBP = new() { DirectionVector = new Vec3(1, 0, 0), PivotPoint = new Vec3(0, 0, 0), AngleMinValue = -10, AngleMaxValue = 10 },
            RotationAxisCE = new() { DirectionVector = new Vec3(0, 1, 0), PivotPoint = new Vec3(0, 0, 1), AngleMinValue = -5, AngleMaxValue = 5 },
            OcclusalPlane = new() { Normal = new Vec3(0, 0, 1), PivotPoint = new Vec3(0, 0, 2), Position = new Vec3(0, 0, 3), CurrentHeight = 7 },
            ProstheticPlaneRegistrationDeviceModelParts = new()
        };

        [Fact]
        public void DeviceModelRoundTripsThroughXml()
        {
            var xml = Device().SerializeObjectToXml();
            var back = ProstheticPlaneRegistrationDeviceModel.DeserializeObjectFromXml(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));
            Assert.Equal("fork", back.Name);
            Assert.Equal(5, back.CurrentAngleCEInDeg);
            Assert.Equal(new Vec3(0, 1, 0), back.RotationAxisCE.DirectionVector);
            Assert.Equal(7, back.OcclusalPlane.CurrentHeight);
            Assert.Equal(new Vec3(1, 2, 3), back.MatrixToWorld * new Vec3(0, 0, 0));
        }

        [Fact]
        public void CopyGivesOwnPlaneAndAxesAndRejectsReversedLimits()
        {
            var device = Device();
            var copy = DefineOcclusalPlaneToolCopyService.DefaultInstance.CopyModel(device);
            copy.OcclusalPlane.CurrentHeight = 1;
            copy.RotationAxisBP.AngleMaxValue = 20;
            Assert.Equal(7, device.OcclusalPlane.CurrentHeight);
            Assert.Equal(10, device.RotationAxisBP.AngleMaxValue);
            Assert.Same(device.ProstheticPlaneRegistrationDeviceModelParts, copy.ProstheticPlaneRegistrationDeviceModelParts);

            device.RotationAxisCE.AngleMinValue = 6;
            Assert.Throws<ArgumentException>(() => DefineOcclusalPlaneToolCopyService.DefaultInstance.CopyModel(device));
        }
    }
}
