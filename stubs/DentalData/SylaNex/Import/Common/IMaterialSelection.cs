// Stand-in for the host's result of the material selection dialog (SylaNex.Import.Common.IMaterialSelection).
using SylaNex.DentalObjects.Model.Constructions;
using SylaNex.Import.Common.Model.Preferences;

namespace SylaNex.Import.Common
{
    public interface IMaterialSelection
    {
        bool IsSelectionDone { get; }
        bool ShowMaterialName { get; }
        IEnumerable<KeyValuePair<ConstructionGroup, MaterialMappingPreferences>> GetMaterialForGroups();
    }
}
