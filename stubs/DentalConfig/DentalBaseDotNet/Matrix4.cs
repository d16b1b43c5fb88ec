// Stand-in for the CAD host's DentalBaseDotNet.Matrix4: a 4x4 transformation matrix, row-major.
namespace DentalBaseDotNet
{
    public class Matrix4
    {
        public double[,] M { get; } = new double[4, 4];

        public static Matrix4 Zero => new Matrix4();

        public static Matrix4 Identity => Translation(Vec3.Zero);

        public static Matrix4 Translation(Vec3 v)
        {
            var m = new Matrix4();
            for (int i = 0; i < 4; i++)
                m.M[i, i] = 1;
            m.M[0, 3] = v.X;
            m.M[1, 3] = v.Y;
            m.M[2, 3] = v.Z;
            return m;
        }
    }
}
