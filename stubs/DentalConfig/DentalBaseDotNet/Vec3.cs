// Stand-in for the CAD host's DentalBaseDotNet.Vec3: a 3D vector.
namespace DentalBaseDotNet
{
    public struct Vec3
    {
        public double X, Y, Z;

        public Vec3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vec3 Zero => new Vec3(0, 0, 0);

        public static Vec3 NaN => new Vec3(double.NaN, double.NaN, double.NaN);

        public static Vec3 AxisX => new Vec3(1, 0, 0);

        public static Vec3 AxisY => new Vec3(0, 1, 0);

        public static Vec3 AxisZ => new Vec3(0, 0, 1);
    }
}
