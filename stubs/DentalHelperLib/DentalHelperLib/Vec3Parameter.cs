// Stand-in for the CAD host's DentalHelperLib.Vec3Parameter: a vector parameter of a render effect.
namespace DentalHelperLib
{
    public class Vec3Parameter
    {
        public string ShortName { get; set; }

        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
    }
}
