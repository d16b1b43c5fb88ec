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
    }
}
