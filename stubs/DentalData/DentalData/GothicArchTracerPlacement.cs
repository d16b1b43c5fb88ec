// Stand-in for the CAD host's DentalData.GothicArchTracerPlacement: where a gothic arch tracer part sits on an occlusal rim.
using DentalBaseDotNet;

namespace DentalData;

public class GothicArchTracerPlacement
{
    public bool IsUpper { get; set; }
    public float PlaneDistance { get; set; }
    public Vec3 PlaneNormal { get; set; }
    public Matrix4 Transformation { get; set; } = Matrix4.Identity;
}
