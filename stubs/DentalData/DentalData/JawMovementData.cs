// Stand-in for the CAD host's DentalData.JawMovementData, the jaw motion data loaded from a motion file.
using DentalBaseDotNet;

namespace DentalData
{
    public class JawMovementData
    {
        public List<JawMovementPath> Pathes { get; } = new();
        public bool HasData => Pathes.Count > 0;
        public bool RequiresRegistration { get; set; }
        // The coordinate system the file's data is given in (for example "axis_orbital").
        public string DataCoordinateSystem { get; set; }
        public Matrix4 RegistrationToScanMatrix { get; set; } = Matrix4.Identity;
        public List<Vec3> PlanePoints { get; set; }
        public Matrix4 MovementRegisterLibraryCoordinateSystem { get; set; }

        public List<JawMovementPath> CalculatePathes()
        {
            foreach (var path in Pathes) path.JawMovementData = this;
            return Pathes.ToList();
        }
    }
}
