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
        SetTexture(0, true, source.GetTexture(0));
        scene?.AddObject(this);
    }

    // The image's own placement matrix (from its pixels to its plane).
    public Matrix4 Image2DMatrix { get; set; } = Matrix4.Identity;

    public bool IlluminationEnabled { get; set; } = true;

    // The name shown for the part instead of its own.
    public string NameOverrideForDisplay { get; set; }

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

    // The image's own axes in the world: its X, Y and normal (Z) direction.
    public Vec3[] ImageAxesInWorldCoordinateSystem => new[] { MatrixToWorld.MultDirMatrix(Vec3.AxisX), MatrixToWorld.MultDirMatrix(Vec3.AxisY), MatrixToWorld.MultDirMatrix(Vec3.AxisZ) };

    public Matrix4 Image2DMatrixFromWorldToPixelCoordinates { get; set; } = Matrix4.Identity;

    // The plane of the image through its centre, with the image normal.
    public CPlane Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(out Vec3 pointOnPlane)
    {
        pointOnPlane = GetCenter();
        return new CPlane(ImageAxesInWorldCoordinateSystem[2], pointOnPlane);
    }

    // The view that shows the image straight on; the host's viewer computes it, so none here.
    public ViewDefinition GetViewDefinitionToAlignThisImage2DPerfectlyToTheScreenWithParallelImageAxes() => null;

    public void SetMeshToEmptyNewMesh() => ClearMesh();

    // Places an image of a treatment image set by its corners; the host's image kernel moves the mesh, so nothing moves here.
    public static void Position2DImageByTwoPointsFromTreatmentImage(ToothPart image, Vec3 topLeft, Vec3 topRight)
    {
    }

    public static void Position2DImageByThreePointsFromTreatmentImage(ToothPart image, Vec3 topLeft, Vec3 topRight, Vec3 bottomLeft)
    {
    }

    // The image as loaded from its file (the host's decoded picture); null before the host loads it.
    public System.Windows.Media.Imaging.BitmapImage BitmapImage { get; set; }

    // The name the image is shown under.
    public string DisplayName { get; set; }

    // Draws the image blended by its alpha channel.
    public bool ForceAlphaBlending { get; set; }

    // A new image part of the picture in the scene; addToScene adds it to the scene's objects.
    public Image2DPart(Scene scene, System.Drawing.Image image, bool addToScene, string name) : base(ToothPartType.Image2D, scene)
    {
        Picture = image;
        Name = name;
        if (addToScene)
            scene?.AddObject(this);
    }

    // The picture the part was made from.
    public System.Drawing.Image Picture { get; }

    // The distance of the point from the image's plane.
    public double distanceTo(Vec3 point)
    {
        Vec3 normal = MatrixToWorld.MultDirMatrix(Vec3.AxisZ).GetNormalized();
        return Math.Abs((point - MatrixToWorld * Vec3.Zero).Dot(normal));
    }

    // A direction of the image's own axes in the scene, normalized.
    public Vec3 FromLocalCoordinateSystemDirectionNormalized(Vec3 direction) => MatrixToWorld.MultDirMatrix(direction).GetNormalized();
    public System.Drawing.Color BackColor { get; set; }
    public bool Gingiva { get; set; }
    public bool IncludeGingiva { get; set; }
    public bool IntersectsWithLowerJaw { get; set; }
    public ScreenshotItemInformation ScreenshotItemInformation { get; set; }

    // The copy of the image the report shows (the image with its placement).
    public Image2DPart CopyForSmileDesignReport() => new Image2DPart(Scene, this);

    // The images that hang under this image, and the images under those.
    public IEnumerable<T> GetDescendants<T>() where T : Image2DPart
    {
        foreach (T child in (Jaw?.AllParts ?? new List<ToothPart>()).OfType<T>().Where(i => i.ParentImage == this))
        {
            yield return child;
            foreach (T descendant in child.GetDescendants<T>())
                yield return descendant;
        }
    }
}
