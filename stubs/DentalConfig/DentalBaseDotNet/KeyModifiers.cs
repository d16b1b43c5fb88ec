// Stand-in for the CAD host's DentalBaseDotNet.KeyModifiers: the modifier keys held during a viewer mouse event.
namespace DentalBaseDotNet
{
    [Flags]
    public enum KeyModifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
    }
}
