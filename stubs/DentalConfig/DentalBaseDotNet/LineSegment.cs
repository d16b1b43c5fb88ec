// Stand-in for the CAD host's DentalBaseDotNet.LineSegment: a segment from a start to an end point.
namespace DentalBaseDotNet;

public class LineSegment
{
    public LineSegment(Vec3 start, Vec3 end)
    {
        Start = start;
        End = end;
    }

    public Vec3 Start { get; set; }

    public Vec3 End { get; set; }
}
