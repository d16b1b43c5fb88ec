// Stand-in for the CAD host's DentalBaseDotNet.ModelTooth: one tooth of a tooth bow's model teeth (its number, position and axes).
namespace DentalBaseDotNet;

public class ModelTooth
{
    public int Number { get; set; }
    public Vec3 Position { get; set; }
    public Vec3 AxisOcclusal { get; set; }
    public Vec3 AxisMesial { get; set; }
}
