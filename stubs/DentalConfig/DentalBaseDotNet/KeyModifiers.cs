// Stand-in for the CAD host's DentalBaseDotNet.KeyModifiers: the modifier keys held during a viewer mouse event.
namespace DentalBaseDotNet
{
    // The values are those of System.Windows.Forms.Keys' modifier bits, which some callers read them as.
    [Flags]
    public enum KeyModifiers
    {
        None = 0,
        Shift = 0x10000,
        Control = 0x20000,
        Alt = 0x40000,
    }
}
