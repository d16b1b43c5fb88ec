// Stand-in for the CAD host's DentalHelperLib.ProcessorViewBase, the view base of processor controls: keeps their hotkeys.
namespace DentalHelperLib
{
    public class ProcessorViewBase : System.Windows.Controls.UserControl
    {
        public List<HotkeyDefinition> Hotkeys { get; } = new List<HotkeyDefinition>();

        public void RegisterHotkey(HotkeyDefinition definition)
        {
            Hotkeys.Add(definition);
        }
    }
}
