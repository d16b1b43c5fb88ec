// Stand-in for the CAD host's DentalHelperLib.DirectionEditInterface: an arrow the user drags in the viewer to set a direction.
using DentalBaseDotNet;

namespace DentalHelperLib;

public class DirectionEditInterface : BasicEditInterface
{
    public DirectionEditInterface(Viewer viewer) : base(viewer) { }

    public DirectionEditInterface(object viewerOrScene, MaterialColor color, Vec3 direction) : base(viewerOrScene)
    {
        Direction = direction;
    }

    public Vec3 Direction { get; set; }
    public Vec3 Origin { get; set; }
    public float ArrowLength { get; set; }
    public float ArrowThickness { get; set; }
    public System.Drawing.Color ArrowColor { get; set; }
    public System.Drawing.Color BallColor { get; set; }
}
