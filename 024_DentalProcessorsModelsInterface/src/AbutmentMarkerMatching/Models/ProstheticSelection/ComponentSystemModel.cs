/*
 * Top node of the component tree: a component system with its prosthetic types, the implant
 * configs it contains and their connection IDs, which can be marked as a favorite and is what
 * ProstheticSelectionModel offers for favoriting.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using DentalConfig.ComponentModel;
using DentalData;
using DentalProcessors.Models.Interface.Services.Favorites;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection
{
    public class ComponentSystemModel : NotifyPropertyChangedBase, IComponentNodeModel, ILibraryFavorite
    {

        public ComponentSystemModel(IReadOnlyCollection<ComponentTypeModel> prostheticTypes,
                                    IReadOnlyCollection<ImplantConfig> childConfigs,
                                    IReadOnlyCollection<string> connectionIDs)
        {
            ProstheticTypes = prostheticTypes;
            ChildConfigs = childConfigs;
            ConnectionIDs = connectionIDs;
        }
        
        public IReadOnlyCollection<ComponentTypeModel> ProstheticTypes { get; }
        public IReadOnlyCollection<ImplantConfig> ChildConfigs { get; }

        public bool IsFavorite { get; set; }
        /// <summary>
        /// Uses the library entry keyword of the first child config, so ChildConfigs must not be
        /// empty, since First() throws InvalidOperationException on an empty collection. Systems
        /// whose first configs share a keyword share one favorite.
        /// </summary>
        public string FavoriteKey => ChildConfigs.First().SelectedLibraryEntry.Keyword;
        /// <summary>
        /// Component system favorites are stored under this key, apart from the connection
        /// favorites.
        /// </summary>
        public static string LibraryKey => "ImplantLibraryFavourites";
        public IReadOnlyCollection<string> ConnectionIDs { get; }
    }
}
