// Stand-in for the CAD host's DentalBaseDotNet.MeshCurveObjectDotNet: a curve that runs over a mesh (a margin or boundary line).
namespace DentalBaseDotNet
{
    public class MeshCurveObjectDotNet : ViewerObject
    {
        public MeshCurveObjectDotNet()
        {
        }

        // The points of the curve in world coordinates.
        public List<Vec3> PointsGlobal { get; } = new();

        // Whether the subgingival detector found the margin; null when the margin was not detected.
        public bool? SubgingivaDetectorUsed { get; set; }

        public bool PreparationMarginUserIgnoredToothInconsistensyAlongJaw { get; set; }

        public List<Vec3> GetAllPoints() => PointsGlobal;

        // A new curve with the same points (the copy a margin tool edits).
        public MeshCurveObjectDotNet CreateCopyOfPreparationMargin()
        {
            var copy = new MeshCurveObjectDotNet();
            copy.PointsGlobal.AddRange(PointsGlobal);
            copy.SubgingivaDetectorUsed = SubgingivaDetectorUsed;
            return copy;
        }

        // The curve along the way over the part's mesh.
        public MeshCurveObjectDotNet(DentalData.ToothPart part, DentalData.MeshWay way)
            : base(part?.Scene)
        {
            PointCount = way?.Count ?? 0;
        }
}
}
