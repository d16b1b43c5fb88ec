// Stand-in for the CAD host's DentalBaseDotNet.Vec4.
namespace DentalBaseDotNet;

public struct Vec4
{
    public double x, y, z, w;

    public Vec4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Vec4 operator +(Vec4 a, Vec4 b) => new(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
}
