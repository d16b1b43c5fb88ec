// Stand-in for the CAD host's DentalHelperLib.BoneReductionMask: the stored form of a bone reduction mask (its outline points and placement).
using DentalBaseDotNet;

namespace DentalHelperLib
{
    public class BoneReductionMask : ICloneable
    {
        public Matrix4 placement_matrix;

        public List<Vec3> points = new List<Vec3>();

        public object Clone()
        {
            var clone = (BoneReductionMask)MemberwiseClone();
            clone.points = new List<Vec3>(points);
            return clone;
        }
    }
}
