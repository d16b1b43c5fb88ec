/*
 * Lowest node of the component tree, listed in ComponentTypeModel.SubTypes: holds the implant
 * configs it groups, their connection IDs and a settable flag for whether it matches the current
 * filters.
 */
#nullable enable
using System.Collections.Generic;
using DentalConfig.ComponentModel;
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection
{
    public class ComponentSubTypeModel : NotifyPropertyChangedBase, IComponentNodeModel
    {
        public bool IsMatchingCurrentFilters { get; set; }
        public IReadOnlyCollection<ImplantConfig> ChildConfigs { get; init; } = System.Array.Empty<ImplantConfig>();
        public IReadOnlyCollection<string> ConnectionIDs { get; init; } = System.Array.Empty<string>();
    }
}
