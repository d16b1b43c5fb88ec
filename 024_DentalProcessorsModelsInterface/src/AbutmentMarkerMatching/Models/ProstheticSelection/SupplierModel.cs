using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalConfig.ComponentModel;
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;

/// <summary>
/// Holds one supplier's prosthetic systems and restorations together so the selection can list them
/// side by side.
/// </summary>
public class SupplierModel : NotifyPropertyChangedBase
{
    /// <summary>
    /// Both collections are stored as passed, with no null check, and the init setters still let an
    /// object initializer replace them after this constructor runs.
    /// </summary>
    public SupplierModel(IReadOnlyCollection<ComponentSystemModel> prostheticSystems, IReadOnlyCollection<ImplantConfig> childConfigs)
    {
        ProstheticSystems = prostheticSystems;
        ChildConfigs = childConfigs;
    }
    
    /// <summary>
    /// All prosthetic systems that belong to this supplier.
    /// </summary>
    public IReadOnlyCollection<ComponentSystemModel> ProstheticSystems { get; init; }
    
    /// <summary>
    /// Contains all of this supplier's restorations.
    /// For children see <see cref="ImplantPlanningData.ChildConfigs"/>.
    /// <para/>
    /// Currently not included in Model however, since the config does not need a binding to external dependencies.
    /// </summary>
    public IReadOnlyCollection<ImplantConfig> ChildConfigs { get; init; }
}
