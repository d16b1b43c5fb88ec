// Stand-in for the CAD host's hotkey contract (DentalConfig.IHotkeyHandler): true when the key was handled.
using System.Windows.Input;

namespace DentalConfig
{
    public interface IHotkeyHandler
    {
        bool HandleHotkey(object sender, Key key);
    }
}
