// Stand-in for the CAD host's DentalBaseDotNet.Triangle: triangle helpers.
namespace DentalBaseDotNet
{
    public static class Triangle
    {
        // The radius of the circle through the three points; center receives its center.
        public static double GetCircumcircleRadius(Vec3 a, Vec3 b, Vec3 c, ref Vec3 center)
        {
            Vec3 ab = b - a;
            Vec3 ac = c - a;
            Vec3 n = ab.Cross(ac);
            double d = 2 * n.Dot(n);
            Vec3 toCenter = (n.Cross(ab) * ac.Dot(ac) + ac.Cross(n) * ab.Dot(ab)) / d;
            center = a + toCenter;
            return toCenter.Length;
        }
    }
}
