// Stand-in for the CAD host's DentalData.Image2DPart, a 2D photo placed in the scene.
using DentalBaseDotNet;

namespace DentalData;

public class Image2DPart : ToothPart
{
    public Image2DPart() : base(ToothPartType.Image2D) { }
    public Image2DPart(ToothPartType partType, Scene scene) : base(partType, scene) { }

    public bool? AlignedToGeometry { get; set; }
    public Image2DPart ParentImage { get; set; }
    public List<ToothPart> ClippedParts { get; } = new();

    /// <summary>The image's x, y and normal axes in world coordinates.</summary>
    public static Vec3[] Get2DImageAxesInWorldCoordinateSystem(ToothPart image)
        => new[] { image.MatrixToWorld.MultDirMatrix(Vec3.AxisX), image.MatrixToWorld.MultDirMatrix(Vec3.AxisY), image.MatrixToWorld.MultDirMatrix(Vec3.AxisZ) };
}
