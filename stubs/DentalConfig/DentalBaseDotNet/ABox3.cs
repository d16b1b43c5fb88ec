// Stand-in for the CAD host's DentalBaseDotNet.ABox3, an axis aligned box.
namespace DentalBaseDotNet;

public class ABox3
{
    public ABox3() { }
    public ABox3(Vec3 min, Vec3 max) { Min = min; Max = max; }

    public Vec3 Min { get; set; }
    public Vec3 Max { get; set; }
}
