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

}
