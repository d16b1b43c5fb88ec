// Stand-in for the CAD host's DentalBaseDotNet.OBox3: a box given by its centre and half extents (along the world axes here).
namespace DentalBaseDotNet
{
    public struct OBox3
    {
        public Vec3 Center { get; set; }

        public Vec3 HalfExtents { get; set; }

        public bool IsEmpty => HalfExtents == Vec3.Zero;

        public OBox3 GetScaled(double factor)
        {
            return new OBox3 { Center = Center, HalfExtents = HalfExtents * factor };
        }

        public bool Contains(Vec3 p)
        {
            return Math.Abs(p.X - Center.X) <= HalfExtents.X && Math.Abs(p.Y - Center.Y) <= HalfExtents.Y && Math.Abs(p.Z - Center.Z) <= HalfExtents.Z;
        }
    }
}
