/*
 * Middle level of the component tree, between ComponentSystemModel and ComponentSubTypeModel:
 * holds its subtypes, the implant configs it contains and their connection IDs, with a flag for
 * whether it matches the current filters.
 */
#nullable enable
using System.Collections.Generic;
using DentalConfig.ComponentModel;
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection
{
    public class ComponentTypeModel : NotifyPropertyChangedBase, IComponentNodeModel
    {
        public bool IsMatchingCurrentFilters { get; set; }
        /// <summary>
        /// All three collections default to empty when left out of the object initializer and
        /// cannot be reassigned after initialization.
        /// </summary>
        public IReadOnlyCollection<ComponentSubTypeModel> SubTypes { get; init; } = System.Array.Empty<ComponentSubTypeModel>();
        public IReadOnlyCollection<ImplantConfig> ChildConfigs { get; init; } = System.Array.Empty<ImplantConfig>();
        public IReadOnlyCollection<string> ConnectionIDs { get; init; } = System.Array.Empty<string>();
    }
}
