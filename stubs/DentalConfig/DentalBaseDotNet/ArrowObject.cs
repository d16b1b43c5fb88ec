// Stand-in for the CAD host's DentalBaseDotNet.ArrowObject: an arrow along a line segment (nothing is drawn).
namespace DentalBaseDotNet;

public class ArrowObject : ViewerObject
{
    public ArrowObject() { }

    public ArrowObject(Viewer viewer, LineSegment line) : base(viewer) => Line = line;

    public LineSegment Line { get; set; }

    public bool UseFixedRadiuses { get; set; }

    public double FixedHeadRadius { get; set; }

    public double FixedBodyRadius { get; set; }

    public Vec3 Start { get; set; }
    public Vec3 End { get; set; }
    public double BodyHeadLengthRatio { get; set; }
    public double BodyRadiusToLengthRatio { get; set; }
    public double HeadRadiusToBodyRadiusRatio { get; set; }
    // Heads at both ends.
    public bool Bidirectional { get; set; }

}
