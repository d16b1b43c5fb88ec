// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.Helper: a smile design helper (line, plane, curve) placed in the scene.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class Helper : ToothPart
{
    public delegate void HelperDeleted(Helper helper);

    public delegate void SyncOrientationMethod(Helper helper, Matrix4 orientationRelative);

    private readonly HelperDeleted _deleted;
    private readonly SyncOrientationMethod _syncOrientation;

    public Helper() : base(ToothPartType.Helper) { }

    public Helper(Scene scene, Vec3 origin, Matrix4 orientation, HelperDeleted deleted, SyncOrientationMethod syncOrientation) : base(ToothPartType.Helper, scene)
    {
        Center = origin;
        Orientation = orientation;
        _deleted = deleted;
        _syncOrientation = syncOrientation;
        scene?.AddObject(this);
    }

    public Vec3 Center { get; set; }

    public Matrix4 Orientation { get; set; } = Matrix4.Identity;

    // The point of the rotation handle; set by the host's handle drag or by the caller.
    public Vec3 RotationControl { get; set; } = Vec3.NaN;

    public bool Editable { get; set; }

    // The angle text shown at the helper.
    public string AngleDisplay { get; set; }

    public Vec3 CenterControlLocation() => Center;

    public Vec3 OrientationControlLocation() => RotationControl.isNaN ? Center + Orientation.GetDirMatrix() * Vec3.AxisX : RotationControl;

    // Turns this helper by the relative orientation another helper was turned by.
    public void SyncOrientation(Helper source, Matrix4 orientationRelative)
    {
        if (source == this)
            return;
        Orientation *= orientationRelative;
    }

    public void Delete() => _deleted?.Invoke(this);

    // Whether the helper's rotation handle is locked.
    public bool OrientationLocked { get; set; }
}
