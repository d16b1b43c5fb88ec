// Stand-in for the CAD host's GothicArchTracerAlignmentEditInterface: the mouse edit interface (arrows) that moves and turns the gothic arch
// tracer parts. No mouse handling here: it keeps its children, rotation center and limits.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib;

public class GothicArchTracerAlignmentEditInterface : AlignmentEditInterface
{
    public GothicArchTracerAlignmentEditInterface(Scene scene, float arrowSize, float arrowThickness, float arrowDistance) : base(scene, arrowSize, arrowThickness, arrowDistance) { }

    public bool LimitToZPlane { get; set; }
    public Vec3 RotationCenter { get; private set; }
    public bool RestrictedTranslation { get; private set; }
    public bool RestrictedRotation { get; private set; }

    public void ChildObjectAdd(ViewerObject child, bool storeBackupData) => ChildObjectAdd(child, inheritAllParentProperties: true);

    public void SetRotationCenter(Vec3 center) => RotationCenter = center;

    public void DeriveRotationCenterFromChildObjects()
    {
        if (ChildObjects.Count > 0)
            RotationCenter = ChildObjects.Select(c => c.Location).Aggregate((a, b) => a + b) / ChildObjects.Count;
    }

    public void ActivateRestrictedTranslation(Vec3 center, float limit) => RestrictedTranslation = true;

    public void DeactivateRestrictedTranslation() => RestrictedTranslation = false;

    public void ActivateRestrictedRotation(Vec3 axisX, Vec3 axisY, Vec3 axisZ, float minAngle, float maxAngle) => RestrictedRotation = true;
}
