// Stand-in for the CAD host's DentalConfig.HandleHotkeyEventHandler: a hotkey handler that sets handled when it took the key.
namespace DentalConfig
{
    public delegate void HandleHotkeyEventHandler(object sender, System.Windows.Input.Key key, ref bool handled);
}
