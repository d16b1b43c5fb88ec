// Stand-in for the host's material choice of one construction group (SylaNex.Import.Common.Model.Preferences.MaterialMappingPreferences).
using SylaNex.Base.WorkParameters.Model;
using SylaNex.Import.Common.PreferenceFilter;

namespace SylaNex.Import.Common.Model.Preferences
{
    public class MaterialMappingPreferences
    {
        public WorkDefinition SelectedMaterial { get; set; }
        public MaterialFilter SelectedMaterialFilter { get; set; }
        public bool MakeSelectedMaterialPreferred { get; set; }
        public bool MakeSelectedMaterialFilterPreferred { get; set; }
    }
}
