// Stand-in for the CAD host's DentalBaseDotNet.OBox3: an oriented box by its centre and its three half-axes.
namespace DentalBaseDotNet
{
    public struct OBox3
    {
        private readonly Vec3[] _axes;

        public OBox3(Vec3 axis0, Vec3 axis1, Vec3 axis2) : this()
        {
            _axes = new[] { axis0, axis1, axis2 };
        }

        public Vec3 Center { get; set; }

        public Vec3 GetAxis(int i) => _axes?[i] ?? Vec3.Zero;

        public bool IsEmpty => _axes == null || _axes.All(a => a.Length == 0);

        public OBox3 GetScaled(double factor) => new OBox3(GetAxis(0) * factor, GetAxis(1) * factor, GetAxis(2) * factor) { Center = Center };

        // Inside when the offset from the centre projects within each half-axis.
        public bool Contains(Vec3 p)
        {
            var box = this;
            var d = p - Center;
            return !IsEmpty && Enumerable.Range(0, 3).All(i => Math.Abs(d.Dot(box.GetAxis(i))) <= box.GetAxis(i).Dot(box.GetAxis(i)));
        }

        public static OBox3 EmptyBox => new OBox3(Vec3.Zero, Vec3.Zero, Vec3.Zero);

        public Vec3 AxisLengths => new Vec3(GetAxis(0).Length, GetAxis(1).Length, GetAxis(2).Length);
    }
}
