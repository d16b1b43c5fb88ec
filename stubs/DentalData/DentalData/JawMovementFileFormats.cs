// Stand-in for the CAD host's DentalData.JawMovementFileFormats, the records of jaw motion files.
using DentalBaseDotNet;

namespace DentalData
{
    public static class JawMovementFileFormats
    {
        // The registration device's plane and coordinate system stored with a bite registration.
        public class MovementRegisterInfo
        {
            public List<Vec3> Plane { get; set; }
            public Matrix4 CoordinateSystem { get; set; }
        }

        // The records of a dental measurement (jaw motion) file.
        public static class DentalMeasurement
        {
            // The articulator values one jaw motion recording proposes.
            public class JMArticulatorSettingsBase
            {
                public ConstructionParam Parameter { get; set; }
                public double Value { get; set; }
            }

            // A recorded range of motion.
            public class Rom
            {
            }

            // A recorded position of the upper jaw: its marks.
            public class Position
            {
                public List<Vec3> MarkData { get; set; }
            }

            public class dental_measurement : JawMovementData
            {
                public string CoordinateSystem { get; set; }
                public List<JMArticulatorSettingsBase> ArticulatorSettings { get; set; }
                public List<Rom> Roms { get; set; }
                public Position UpperPosition { get; set; }
            }
        }
    }
}
