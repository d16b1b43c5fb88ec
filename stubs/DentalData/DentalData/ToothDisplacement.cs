// Stand-in for the CAD host's DentalData.ToothDisplacement: how far a tooth of an ortho setup moved from its initial
// place (translations in mm, rotations in degrees, in the tooth's own axes).
namespace DentalData
{
    public struct ToothDisplacement
    {
        public static ToothDisplacement Default => new ToothDisplacement();

        public double MesialDistal { get; set; }
        public double BuccalLingual { get; set; }
        public double ExtrusionIntrusion { get; set; }
        public double Angulation { get; set; }
        public double Inclination { get; set; }
        public double Rotation { get; set; }
    }
}
