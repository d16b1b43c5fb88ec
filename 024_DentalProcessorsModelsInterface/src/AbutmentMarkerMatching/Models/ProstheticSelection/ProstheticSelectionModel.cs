/*
 * Holds the state of choosing a prosthetic component for a tooth: the available suppliers,
 * component systems and configs, the current choice at each tree level, and the filter results.
 * The selected supplier is stored in the shared FilteringModel, while the selected system, type,
 * subtype and config are plain properties of this class. Component systems are the items that can
 * be marked as favorites.
 */
#nullable enable
using System.Collections.Generic;
using DentalConfig.ComponentModel;
using DentalData;
using DentalProcessors.Models.Interface.Services.Favorites;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection
{
    public class ProstheticSelectionModel : NotifyPropertyChangedBase, ILibraryFavoriteSelectionModel<ComponentSystemModel>
    {
        public ProstheticSelectionModel(IReadOnlyCollection<SupplierModel> suppliers,
                                        IReadOnlyCollection<ComponentSystemModel> componentSystems,
                                        IReadOnlyCollection<ImplantConfig> childConfigs,
                                        FilteringModel filteringModel)
        {
            Suppliers = suppliers;
            ComponentSystems = componentSystems;
            ChildConfigs = childConfigs;
            FilteringModel = filteringModel;
        }

        /// <summary>
        /// Back-reference to the owning per-tooth model; the constructor does not set it, so it is
        /// null until a caller assigns it.
        /// </summary>
        public ImplantPartsSelectionForToothModel? ParentModel { get; set; }
        public IReadOnlyCollection<SupplierModel> Suppliers { get; }
        public IReadOnlyCollection<ComponentSystemModel> ComponentSystems { get; }

        public SupplierModel? SelectedSupplier
        {
            // We bind to the Filtering model in order to reuse it and the behavior it has when filtering
            get => FilteringModel.SelectedSupplier; 
            // Writes through FilteringModel.Set, so the value lives on the filtering model and the
            // getter reads it back from there.
            set => FilteringModel.Set(m => m.SelectedSupplier, value);  
        }

        public ComponentSystemModel? SelectedComponentSystem { get; set; }
        public ComponentSubTypeModel? SelectedSubType { get; set; }

        public ComponentTypeModel? SelectedType { get; set; }

        public ImplantConfig? SelectedImplantConfig { get; set; }
        public bool IsSelectionOngoing { get; set; }
        public bool ShowOnlyFavorites { get; set; }
        public IEnumerable<ComponentSystemModel> FavoritableItems => ComponentSystems;

        /// <summary>
        /// Both start empty and are replaced as a whole, unlike ChildConfigs, which the constructor
        /// fixes.
        /// </summary>
        public IReadOnlyCollection<ComponentSubTypeModel> ComponentSubTypes { get; set; } = System.Array.Empty<ComponentSubTypeModel>();
        public IReadOnlyCollection<ComponentTypeModel> ComponentTypes { get; set; } = System.Array.Empty<ComponentTypeModel>();

        /// <summary>
        /// All configs passed in at construction; MatchingConfigs holds those matching the filters,
        /// and stays null until assigned.
        /// </summary>
        public IReadOnlyCollection<ImplantConfig> ChildConfigs { get; }

        /// <summary>
        /// The configs that matches the <see cref="FilteringModel"/>
        /// </summary>
        public HashSet<ImplantConfig>? MatchingConfigs { get; set; }
        public FilteringModel FilteringModel { get; }
    }
}
