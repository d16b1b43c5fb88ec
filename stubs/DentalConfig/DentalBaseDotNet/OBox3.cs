// Stand-in for the CAD host's DentalBaseDotNet.OBox3: an oriented box by its centre and its three half-axes.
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
        // Corner i (0 to 7): bit k of i picks the + or - end of half-axis k.
        public Vec3 GetCorner(int i) => Center + _axes[0] * ((i & 1) == 0 ? -1 : 1) + _axes[1] * ((i & 2) == 0 ? -1 : 1) + _axes[2] * ((i & 4) == 0 ? -1 : 1);

        // The extent of the box along a direction, as the smallest and largest signed distance from a point.
        public void GetSpan(Vec3 direction, out double min, out double max, Vec3 from)
        {
            var d = direction.GetNormalized();
            double c = (Center - from).Dot(d);
            double r = _axes.Sum(a => Math.Abs(a.Dot(d)));
            min = c - r;
            max = c + r;
        }

        public bool IsEmpty => _axes.All(a => a.Length == 0);

        public OBox3 GetScaled(double factor) => new OBox3(_axes[0] * factor, _axes[1] * factor, _axes[2] * factor) { Center = Center };

        // Inside when the offset from the centre projects within each half-axis.
        public bool Contains(Vec3 p)
        {
            var d = p - Center;
            return !IsEmpty && _axes.All(a => Math.Abs(d.Dot(a)) <= a.Dot(a));
        }
    }
}
