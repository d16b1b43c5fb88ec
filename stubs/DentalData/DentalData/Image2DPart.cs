// Stand-in for the CAD host's DentalData.Image2DPart, a 2D photo placed in the scene.
using DentalBaseDotNet;

namespace DentalData;

public class Image2DPart : ToothPart
{
    public Image2DPart() : base(ToothPartType.Image2D) { }
    public Image2DPart(ToothPartType partType, Scene scene) : base(partType, scene) { }

    // A copy of the image in another scene (same file, placement, tint and textures).
    public Image2DPart(Scene scene, Image2DPart source) : base(source.PartType, scene)
    {
        FileName = source.FileName;
        MatrixToWorld = source.MatrixToWorld;
        Image2DMatrix = source.Image2DMatrix;
        Tint = source.Tint;
        Textures.AddRange(source.Textures);
        scene?.AddObject(this);
    }

    // The image's own placement matrix (from its pixels to its plane).
    public Matrix4 Image2DMatrix { get; set; } = Matrix4.Identity;

    // The colour the image is multiplied with (1, 1, 1: unchanged).
    public Vec3 Tint { get; set; } = new Vec3(1, 1, 1);

    public bool IlluminationEnabled { get; set; } = true;

    // The name shown for the part instead of its own.
    public string NameOverrideForDisplay { get; set; }

    // The image's pixel textures (loaded by the host's texture loader).
    public List<System.Drawing.Bitmap> Textures { get; } = new();

    public System.Drawing.Bitmap GetTexture(int index) => Textures[index];

    // The matrix that keeps the image facing the view, taken from the image's current placement.
    public Matrix4 AlignImageToViewMatrix { get; private set; } = Matrix4.Identity;

    public void UpdateAlignImageToViewMatrix() => AlignImageToViewMatrix = MatrixToWorld;

    // Zooms the scene to the image (the camera move is the host's renderer).
    public void ZoomToImage(bool animate) => Scene?.ZoomToBox(new OBox3(MatrixToWorld * BoundingBoxLocal.Center, MatrixToWorld.MultDirMatrix(Vec3.AxisX) * BoundingBoxLocal.Extends.x, MatrixToWorld.MultDirMatrix(Vec3.AxisY) * BoundingBoxLocal.Extends.y, MatrixToWorld.MultDirMatrix(Vec3.AxisZ) * BoundingBoxLocal.Extends.z));

    public bool? AlignedToGeometry { get; set; }
    public Image2DPart ParentImage { get; set; }
    public List<ToothPart> ClippedParts { get; } = new();

    /// <summary>The image's x, y and normal axes in world coordinates.</summary>
    public static Vec3[] Get2DImageAxesInWorldCoordinateSystem(ToothPart image)
        => new[] { image.MatrixToWorld.MultDirMatrix(Vec3.AxisX), image.MatrixToWorld.MultDirMatrix(Vec3.AxisY), image.MatrixToWorld.MultDirMatrix(Vec3.AxisZ) };
}
