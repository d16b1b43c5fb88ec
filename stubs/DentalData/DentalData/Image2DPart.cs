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
}
