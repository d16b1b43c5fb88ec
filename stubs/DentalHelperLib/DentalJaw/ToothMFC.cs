// Stand-in for the CAD host's DentalJaw.ToothMFC: a tooth of the chain mode's arch.
using System.Windows.Media.Media3D;

namespace DentalJaw
{
    public class ToothMFC
    {
        public int Id { get; set; }

        public Position toothModelPosition { get; } = new Position();

        public class Position
        {
            public Vector3D Values { get; set; }
        }
    }
}
