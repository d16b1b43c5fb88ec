// Stand-in for the CAD host's DentalHelperLib.Vec4Parameter: a four-component parameter of a render effect.
namespace DentalHelperLib
{
    public class Vec4Parameter
    {
        public string ShortName { get; set; }

        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        public double w { get; set; }
    }
}
