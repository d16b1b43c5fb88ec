// Stand-in for the CAD host's DentalData.CutViewController, the cut plane of the 2D cut view.
using DentalBaseDotNet;

namespace DentalData;

public class CutViewController
{
    public Matrix4 CutMatrix { get; set; } = Matrix4.Identity;

    public void TransformCut(Matrix4 matrix) => CutMatrix = matrix * CutMatrix;
}
