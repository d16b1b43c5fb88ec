// Stand-in for the CAD host's DentalBaseDotNet.OBox3: an oriented box by its three half-axes.
namespace DentalBaseDotNet
{
    public class OBox3
    {
        private readonly Vec3[] _axes;

        public OBox3(Vec3 axis0, Vec3 axis1, Vec3 axis2)
        {
            _axes = new[] { axis0, axis1, axis2 };
        }

        public Vec3 GetAxis(int i) => _axes[i];

        public static OBox3 EmptyBox => new OBox3(Vec3.Zero, Vec3.Zero, Vec3.Zero);

        public Vec3 Center { get; set; }

        public Vec3 AxisLengths => new Vec3(_axes[0].Length, _axes[1].Length, _axes[2].Length);
    }
}
