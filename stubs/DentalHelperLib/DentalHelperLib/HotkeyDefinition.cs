// Stand-in for the CAD host's DentalHelperLib.HotkeyDefinition: a key and the control it triggers.
namespace DentalHelperLib
{
    public class HotkeyDefinition
    {
        public System.Windows.Input.Key Key { get; set; }

        public System.Windows.Input.ModifierKeys Modifiers { get; set; }

        // The command the key runs (instead of a target control).
        public System.Windows.Input.ICommand HotkeyCommand { get; set; }

        public object TargetControl { get; set; }

        // The tab selected before the target control is triggered.
        public System.Windows.Controls.TabItem SwitchToTab { get; set; }

        public bool ToggleButtonAllowUncheckByHotkey { get; set; }
    }
}
