// Stand-in for the CAD host's DentalBaseDotNet.OBox3: an oriented box given by its centre and half extents.
namespace DentalBaseDotNet
{
    public class OBox3
    {
        public Vec3 Center { get; set; }

        public Vec3 HalfExtents { get; set; }

        public OBox3 GetScaled(double factor)
        {
            return new OBox3 { Center = Center, HalfExtents = new Vec3(HalfExtents.X * factor, HalfExtents.Y * factor, HalfExtents.Z * factor) };
        }
    }
}
