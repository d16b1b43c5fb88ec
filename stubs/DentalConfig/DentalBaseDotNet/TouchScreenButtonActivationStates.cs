// Stand-in for the CAD host's DentalBaseDotNet.TouchScreenButtonActivationStates: the viewer's touch screen buttons that are active.
namespace DentalBaseDotNet
{
    [System.Flags]
    public enum TouchScreenButtonActivationStates
    {
        None = 0,
        Adapt = 0x1,
        Antagonist = 0x2,
        Disabled = 0x4,
        ApplyButton = 0x8,
        Down = 0x10,
        Manual = 0x20
    }
}
