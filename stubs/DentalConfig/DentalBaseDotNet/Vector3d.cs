// Stand-in for the CAD host's DentalBaseDotNet.Vector3d: a 3D vector of doubles.
namespace DentalBaseDotNet
{
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
