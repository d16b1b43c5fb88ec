// Stand-in for the CAD host's DentalBaseDotNet.RenderLockType: which render locks hold a viewer object.
namespace DentalBaseDotNet;

[Flags]
public enum RenderLockType
{
    None = 0,
    Soft = 1,
    Hard = 2,
    SoftAndHard = Soft | Hard,
}
