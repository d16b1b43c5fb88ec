using DentalConfig.ComponentModel;
using DentalConfig.Utils.Threading.Tasks;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using EnumerableExtensions;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
    /// <summary>
    /// Loading of the prosthetic selection: favourites, tiles and sub view models, the change
    /// handlers, and the system, type and subtype that belong to a selected implant config.
    /// </summary>
    public partial class ProstheticSelectionViewModel
    {
        protected override void OnModelLoaded()
        {
            // The selected component system, when there is one, is the only entry passed; with
            // none selected the list is empty.
            _FavoritesService.LoadAndApplyFavorites(ModelInternal,
                ModelInternal.SelectedComponentSystem is { } selectedComponentSystem ? [selectedComponentSystem] : [],
                ConvertToCompatibleFavoriteKey);

            // Each supplier and each component system gets its own tile view model, in model
            // order.
            _supplierViewModels = ModelInternal.Suppliers
                .Select(supplier => (ISupplierTileViewModel)_ViewModelWithModelFactory.CreateViewModel<IProstheticSupplierTileViewModel>(supplier))
                .ToList();
            _productViewModels = ModelInternal.ComponentSystems
                .Select(system => (IProductTileViewModel)_ViewModelWithModelFactory.CreateViewModel<IComponentSystemTileViewModel>(system))
                .ToList();

            // The filtering, library info and filter chip view models all load from the same
            // model; the chips are loaded through IViewModelWithModel.
            FilteringViewModel.Load(ModelInternal.FilteringModel);
            LibraryInfoViewModel.Load(ModelInternal);
            ((DentalConfig.ViewModels.IViewModelWithModel)FilterChipsViewModel).Load(ModelInternal.FilteringModel);

            // ShowOnlyFavorites goes to the general OnModelPropertyChanged handler; the other
            // properties each have their own.
            ModelInternal.RegisterOnPropertyChanged(this, OnSelectedImplantConfig, nameof(ProstheticSelectionModel.SelectedImplantConfig));
            ModelInternal.RegisterOnPropertyChanged(this, OnSelectedComponentSystemChanged, nameof(ProstheticSelectionModel.SelectedComponentSystem));
            ModelInternal.RegisterOnPropertyChanged(this, OnModelSelectedProstheticTypeChanged, nameof(ProstheticSelectionModel.SelectedType));
            ModelInternal.RegisterOnPropertyChanged(this, OnModelSelectedProstheticSubTypeChanged, nameof(ProstheticSelectionModel.SelectedSubType));
            ModelInternal.RegisterOnPropertyChanged(this, OnModelIsSelectionOngoingChanged, nameof(ProstheticSelectionModel.IsSelectionOngoing));
            ModelInternal.RegisterOnPropertyChanged(this, OnModelPropertyChanged, nameof(ProstheticSelectionModel.ShowOnlyFavorites));
            ModelInternal.FilteringModel.RegisterOnPropertyChanged(this, OnModelFilteringModelPropertyChanged, nameof(FilteringModel.SelectedSupplier));
            ConfigFilters.ForEach(filter => filter.RegisterOnPropertyChanged(this, InvokeApplyFilters));
            // Both handlers run on each filter change, in the order they are added here.
            ModelInternal.FilteringModel.ActiveConfigFilters.CollectionChanged += OnFilterChanged;
            ModelInternal.FilteringModel.ActiveConfigFilters.CollectionChanged += ActiveConfigFilters_CollectionChanged;

            // The filtered lists need MatchingConfigs, which the first filter pass sets.
            ApplyFiltersAsync().Forget(ApplyFiltersMethodNameString);
        }

        /// <summary>
        /// Shows the system, type and subtype that hold the config. False when no system of this
        /// selection holds it.
        /// </summary>
        private bool UpdateSelectedImplantConfig(ImplantConfig? implantConfig)
        {
            // A null config leaves the selection as it is and counts as success.
            if (implantConfig is null)
            {
                return true;
            }

            // The first system whose ChildConfigs hold the config is taken, so a config held by
            // several systems goes to the first one.
            ComponentSystemModel? system = ModelInternal.ComponentSystems.FirstOrDefault(s => s.ChildConfigs.Contains(implantConfig));
            if (system is null)
            {
                return false;
            }

            ComponentTypeModel? type = system.ProstheticTypes.FirstOrDefault(t => t.ChildConfigs.Contains(implantConfig));
            // When no type holds the config, the subtype list is empty and the subtype is null.
            IReadOnlyCollection<ComponentSubTypeModel> subTypes = type?.SubTypes ?? Array.Empty<ComponentSubTypeModel>();
            ComponentSubTypeModel? subType = subTypes.FirstOrDefault(s => s.ChildConfigs.Contains(implantConfig));

            // The system is set first, then the type and subtype lists, and only then SelectedType
            // and SelectedSubType, so each selection comes after its list.
            ModelInternal.Set(m => m.SelectedComponentSystem, system);

            // The lists and their view models are rebuilt only when they differ from what is
            // shown; unchanged lists keep their view models.
            if (DoNotMatch(system.ProstheticTypes, ProstheticTypes))
            {
                ModelInternal.Set(m => m.ComponentTypes, system.ProstheticTypes);
                ProstheticTypes = system.ProstheticTypes
                    .Select(t => _ViewModelWithModelFactory.CreateViewModel<IComponentTypeViewModel>(t))
                    .ToList();
            }

            if (DoNotMatch(subTypes, ProstheticSubTypes))
            {
                ModelInternal.Set(m => m.ComponentSubTypes, subTypes);
                ProstheticSubTypes = subTypes
                    .Select(s => _ViewModelWithModelFactory.CreateViewModel<IComponentSubTypeViewModel>(s))
                    .ToList();
            }

            ModelInternal.Set(m => m.SelectedType, type);
            ModelInternal.Set(m => m.SelectedSubType, subType);
            return true;
        }
    }
}
