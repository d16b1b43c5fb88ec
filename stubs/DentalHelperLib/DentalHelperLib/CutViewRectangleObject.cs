// Stand-in for the CAD host's DentalHelperLib.CutViewRectangleObject: the cut rectangle of a tooth cut view (nothing is drawn).
using DentalBaseDotNet;

namespace DentalHelperLib;

public class CutViewRectangleObject : ViewerObject
{
    public CutViewRectangleObject(Viewer viewer) : base(viewer) { }

    public System.Drawing.Color BorderColor { get; set; }
    public System.Drawing.Color HighlightColor { get; set; }
    public bool StippleTransparency { get; set; }

    // The rectangle's plane: through its location, normal along its local Z axis.
    public CPlane GetPlane() => new CPlane(MatrixToWorld.MultDirMatrix(Vec3.AxisZ).GetNormalized(), Location);
}
