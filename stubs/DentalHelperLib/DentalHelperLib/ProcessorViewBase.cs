// Stand-in for the CAD host's DentalHelperLib.ProcessorViewBase, the view base of processor controls: keeps their hotkeys and view state backups.
using DentalData;

namespace DentalHelperLib
{
    public class ProcessorViewBase : System.Windows.Controls.UserControl
    {
        protected readonly Dictionary<ToothPart, double> SavedOpacities = new();
        protected readonly Dictionary<DentalBaseDotNet.ViewerObject, bool> _savedVisibility = new();

        public virtual IProcessor Processor { get; set; }

        public virtual Scene GetScene() => Processor?.GetScene();

        public List<HotkeyDefinition> Hotkeys { get; } = new List<HotkeyDefinition>();

        public void RegisterHotkey(HotkeyDefinition definition)
        {
            Hotkeys.Add(definition);
        }

        // Keeps the first saved state unless overwriteExisting.
        public void SaveVisibilityFlag(DentalBaseDotNet.ViewerObject obj, bool overwriteExisting = true)
        {
            if (overwriteExisting || !_savedVisibility.ContainsKey(obj))
                _savedVisibility[obj] = obj.Visible;
        }

        // Keeps the part's current opacity, unless one is kept already and overwrite is false.
        public void SaveTransparencyFlag(ToothPart part, bool overwrite)
        {
            if (overwrite || !SavedOpacities.ContainsKey(part))
                SavedOpacities[part] = part.Opacity;
        }
    }
}
