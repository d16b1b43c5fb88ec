// Stand-in for the CAD host's DentalBaseDotNet.CPlane: a plane by unit normal and a point on it.
namespace DentalBaseDotNet
{
    public class CPlane
    {
        private readonly Vec3 _point;

        public CPlane(Vec3 normal, Vec3 point)
        {
            normal.Normalize();
            Normal = normal;
            _point = point;
        }

        public CPlane(Vec3 p1, Vec3 p2, Vec3 p3) : this((p2 - p1).Cross(p3 - p1), p1)
        {
        }

        public Vec3 Normal { get; }

        public Vec3 projectPoint(Vec3 p) => p - Normal * (p - _point).Dot(Normal);

        public CPlane GetTransformed(Matrix4 m) => new CPlane(m.MultDirMatrix(Normal), m * _point);
    }
}
