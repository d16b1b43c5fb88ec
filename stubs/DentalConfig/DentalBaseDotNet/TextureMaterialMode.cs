// Stand-in for the CAD host's DentalBaseDotNet.TextureMaterialMode: how a textured mesh is drawn (members are added as callers
// come into the build).
namespace DentalBaseDotNet;

public enum TextureMaterialMode
{
    DiffuseBlue,
    SegmentedToothModel,
    Smile,
}
