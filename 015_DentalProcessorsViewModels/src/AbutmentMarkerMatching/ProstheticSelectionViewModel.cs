/*
 * Drives the screen where a user picks a prosthetic product for one tooth: supplier tiles, product
 * (component system) tiles, and type and subtype lists, all narrowed by a set of filters and a
 * free-text search. Any filter or search change, or the favourites switch, starts
 * ApplyFiltersAsync, which filters the model's child configs off the UI thread, stores the result
 * in MatchingConfigs, marks which types and subtypes still match, refreshes the filtered tile
 * lists and may auto-select a lone remaining choice. Picking a product, type or subtype goes
 * through SelectImplantConfig, which takes that node's first config, asks the user to confirm
 * loading its library and stores it as the selected config, or clears the selection again. The
 * selection state lives in the wrapped ProstheticSelectionModel; the view model mostly reads it
 * back and raises change notifications. Two flags block re-entrant filtering and re-entrant
 * selection while either is in progress.
 */
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalConfig.Services.FileSystem;
using DentalConfig.Services.UI;
using DentalConfig.TypeExtensions;
using DentalConfig.Utils;
using DentalConfig.Utils.Threading.Tasks;
using DentalConfig.ViewModels;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalProcessors.Models.Interface.Services.Favorites;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using EnumerableExtensions;
using GalaSoft.MvvmLight;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
    public partial class ProstheticSelectionViewModel : ViewModelWithModel<ProstheticSelectionModel>, IProstheticSelectionViewModel, ISingleToothProductSelectionViewModel
    {
        #region Fields, properties and constructor

        /// <summary>
        /// Message and title keys shown by WarnUser when loading a library fails because its cache
        /// is invalid and no valid config is known.
        /// </summary>
        internal const string UnavailableLibraryTitleTranslationKey = "AbutmentMarkerMatchingProcessor.ProstheticSelection.UnavailableLibrary.Title";
        internal const string UnavailableLibraryMessageTranslationKey = "AbutmentMarkerMatchingProcessor.ProstheticSelection.UnavailableLibrary";

        /// <summary>
        /// Message and title keys shown by WarnUser when the cache exception carries a valid
        /// config, i.e. the software must be restarted.
        /// </summary>
        internal const string RequiredSoftwareRestartTitleTranslationKey = "AbutmentMarkerMatchingProcessor.RestartSoftware.Title";
        internal const string RequiredSoftwareRestartMessageTranslationKey = "AbutmentMarkerMatchingProcessor.RestartSoftware";

        private readonly IFilteringViewModel _filteringViewModel;
        private readonly IFilterChipsViewModel _filterChipsViewModel;
        private readonly ILibraryInfoViewModel _libraryInfoViewModel;
        private readonly ILibraryFavoritesService<ComponentSystemModel> _FavoritesService;
        private readonly IFileSystemService _FileSystemService;
        private readonly IFilteringService _FilteringService;
        private readonly ITranslationProvider _TranslationService;
        private readonly IUIMessagingService _UIMessagingService;
        private readonly IViewModelWithModelFactoryService _ViewModelWithModelFactory;

        /// <summary>
        /// Tile and list view models start as empty arrays rather than null, so the filtered
        /// properties and the ForEach unload calls work before anything is loaded.
        /// </summary>
        private IEnumerable<ISupplierTileViewModel> _supplierViewModels = Array.Empty<ISupplierTileViewModel>();
        private IEnumerable<IProductTileViewModel> _productViewModels = Array.Empty<IProductTileViewModel>();
        private IEnumerable<IComponentTypeViewModel> _prostheticTypes = Array.Empty<IComponentTypeViewModel>();
        private IEnumerable<IComponentSubTypeViewModel> _prostheticSubTypes = Array.Empty<IComponentSubTypeViewModel>();

        private ICommand? _clearSearchTextCommand;
        private ICommand? _confirmSelectionCommand;

        private Dispatcher? _dispatcher;

        /// <summary>
        /// Label handed to Forget for every fire-and-forget ApplyFiltersAsync call.
        /// </summary>
        private const string ApplyFiltersMethodNameString = $"{nameof(ProstheticSelectionViewModel)}.{nameof(ApplyFiltersAsync)}";
        /// <summary>
        /// Holds the source for the filtering run in progress; null when no run is active. A new
        /// run cancels the previous one through it.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;

        /// <summary>
        /// Set while ApplyFiltersAsync edits ActiveConfigFilters itself, so the resulting
        /// collection-changed event does not start another filtering run.
        /// </summary>
        private bool _noApplyFilterUpdateRightNow = false;
        /// <summary>
        /// Set while SelectImplantConfig is prompting and storing a config, so selection setters
        /// fired during that work do not start a nested selection.
        /// </summary>
        private bool _noSelectImplantConfigNow = false;

        public ProstheticSelectionViewModel(
            IFilteringViewModel _filteringViewModel,
            ProstheticFilterChipsViewModel _filterChipsViewModel,
            ILibraryInfoViewModel _libraryInfoViewModel,
            ILibraryFavoritesService<ComponentSystemModel> FavoritesService,
            IFileSystemService FileSystemService,
            IFilteringService FilteringService,
            ITranslationProvider TranslationService,
            IUIMessagingService UIMessagingService,
            IViewModelWithModelFactoryService ViewModelWithModelFactory)
        {
            this._filteringViewModel = _filteringViewModel;
            this._filterChipsViewModel = _filterChipsViewModel;
            this._libraryInfoViewModel = _libraryInfoViewModel;
            this._FavoritesService = FavoritesService;
            this._FileSystemService = FileSystemService;
            this._FilteringService = FilteringService;
            this._TranslationService = TranslationService;
            this._UIMessagingService = UIMessagingService;
            this._ViewModelWithModelFactory = ViewModelWithModelFactory;
        }

        public IFilteringViewModel FilteringViewModel => _filteringViewModel;
        public IFilterChipsViewModel FilterChipsViewModel => _filterChipsViewModel;
        public ILibraryInfoViewModel LibraryInfoViewModel => _libraryInfoViewModel;
        /// <summary>
        /// Enumerated lazily: each read re-runs FilterSupplier over the current tiles, and it
        /// throws while MatchingConfigs is still null.
        /// </summary>
        public IEnumerable<ISupplierTileViewModel> FilteredSupplierViewModels
            => _supplierViewModels.OfType<IProstheticSupplierTileViewModel>().Where(FilterSupplier);
        /// <summary>
        /// Same lazy filtering for product tiles via FilterComponentSystem, which also limits them
        /// to the selected supplier's systems.
        /// </summary>
        public IEnumerable<IProductTileViewModel> FilteredProductViewModels
            => _productViewModels.OfType<ComponentSystemTileViewModel>().Where(FilterComponentSystem);
        public string ToothNumber => ModelInternal.ParentModel.Tooth.ToothNumberForDisplay;

        public string SearchText
        {
            // The search string lives on the full-text filter model, so clearing that filter
            // elsewhere and this property stay in step.
            get { return ModelInternal.FilteringModel.FullTextFilter.SearchString; }
            set
            {
                ModelInternal.FilteringModel.FullTextFilter.SearchString = value;
                // Filtering is started without awaiting; the synchronous part (cancelling the old
                // run, building the filter list) happens before the property-changed notification
                // below.
                ApplyFiltersAsync().Forget(ApplyFiltersMethodNameString);
                RaisePropertyChanged();
            }
        }

        public object? SelectedProduct => ModelInternal.SelectedImplantConfig;

        public ISupplierTileViewModel? SelectedSupplierViewModel
        {
            // First, not FirstOrDefault: if no supplier tile wraps the selected supplier this
            // getter throws, so the tile list must contain the model's selected supplier.
            get => ModelInternal.SelectedSupplier != null
                ? _supplierViewModels.OfType<IProstheticSupplierTileViewModel>().First(vm => vm.Model == ModelInternal.SelectedSupplier)
                : null;
            set => ModelInternal.Set(m => m.SelectedSupplier, value != null ? value.As<IProstheticSupplierTileViewModel>().Model : null);
        }

        public IProductTileViewModel? SelectedProductViewModel
        {
            get => ModelInternal.SelectedComponentSystem != null
            ? _productViewModels.OfType<IComponentSystemTileViewModel>().FirstOrDefault(vm => vm.Model == ModelInternal.SelectedComponentSystem)
            : null;
            set
            {
                // A null value yields a null model, which clears the selected component system and
                // then the selected config.
                ComponentSystemModel? model = ((IViewModelWithModel?)value)?.Model.As<ComponentSystemModel>();
                // Re-selecting the same product returns early, so the user is not prompted again
                // to load its library.
                if (ModelInternal.SelectedComponentSystem == model)
                {
                    return;
                }

                ModelInternal.Set(m => m.SelectedComponentSystem, model);

                SelectImplantConfig(model);
            }
        }

        public IEnumerable<IComponentTypeViewModel> ProstheticTypes
        {
            get => _prostheticTypes;
            set
            {
                // Old view models are unloaded before being replaced, so whoever assigns a new
                // list hands ownership of the old one to this setter.
                _prostheticTypes.ForEach(vm => vm.Unload());
                _prostheticTypes = value;
                RaisePropertyChanged();
            }
        }

        public IEnumerable<IComponentSubTypeViewModel> ProstheticSubTypes
        {
            get => _prostheticSubTypes;
            set
            {
                // Same ownership rule as ProstheticTypes; HasSubtypes is also raised because it is
                // derived from this list.
                _prostheticSubTypes.ForEach(vm => vm.Unload());
                _prostheticSubTypes = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(HasSubtypes));
            }
        }

        public IComponentTypeViewModel? SelectedProstheticType
        {
            get => ModelInternal.SelectedType != null
            ? ProstheticTypes.FirstOrDefault(type => type.Model == ModelInternal.SelectedType)
            : null;
            set
            {
                // Selecting a type re-runs SelectImplantConfig with the type node, so its first
                // child config becomes the selected config.
                ComponentTypeModel? model = value?.Model.As<ComponentTypeModel>();
                if (ModelInternal.SelectedType == model)
                {
                    return;
                }

                ModelInternal.Set(m => m.SelectedType, model);

                SelectImplantConfig(model);
            }
        }

        public IComponentSubTypeViewModel? SelectedProstheticSubType
        {
            get =>
                ModelInternal.SelectedSubType != null
                ? ProstheticSubTypes.FirstOrDefault(type => type.Model == ModelInternal.SelectedSubType)
                : null;
            set
            {
                // As for types: an unchanged subtype returns early, otherwise the subtype's first
                // child config is selected.
                ComponentSubTypeModel? model = value?.Model.As<ComponentSubTypeModel>();
                if (ModelInternal.SelectedSubType == model)
                {
                    return;
                }

                ModelInternal.Set(m => m.SelectedSubType, model);

                SelectImplantConfig(model);
            }
        }

        public bool ShowOnlyFavorites
        {
            get { return ModelInternal.ShowOnlyFavorites; }
            set
            {
                // The favourites switch only changes the model; the filter run that follows
                // re-evaluates FilterSupplier and FilterComponentSystem with the new value.
                ModelInternal.Set(m => m.ShowOnlyFavorites, value);
                ApplyFiltersAsync().Forget(ApplyFiltersMethodNameString);
            }
        }

        public bool HasSubtypes => !ProstheticSubTypes.IsNullOrEmpty();

        public ICommand ClearSearchTextCommand =>
            _clearSearchTextCommand ??= new RelayCommand(_ => SearchText = string.Empty);

        public ICommand ConfirmSelectionCommand =>
            _confirmSelectionCommand ??= new RelayCommand(_ => ModelInternal.Set(m => m.IsSelectionOngoing, false));

        internal Dispatcher Dispatcher
        {
            // Falls back to the application dispatcher on first use; assigning a dispatcher
            // replaces it, which ResetSelection then uses.
            get => _dispatcher ??= Application.Current.Dispatcher;
            set => _dispatcher = value;
        }

        #endregion Fields, properties and constructor

        private void ActiveConfigFilters_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // When the full-text filter leaves the active filters (for example through a filter
            // chip), the search box is emptied too, which in turn reapplies filtering.
            if (WasRemovedFromCollection(e, ModelInternal.FilteringModel.FullTextFilter))
            {
                SearchText = string.Empty;
            }
        }

        private bool WasRemovedFromCollection(NotifyCollectionChangedEventArgs e, object objectToCheck)
        {
            // True only when the item is among the old items and not among the new ones. Example:
            // a Replace event with OldItems [F] and NewItems [F] returns false; a Remove with
            // OldItems [F] and NewItems null returns true.
            return e.OldItems != null
                && e.OldItems.Contains(objectToCheck)
                && (e.NewItems == null || !e.NewItems.Contains(objectToCheck));
        }

        protected override void OnModelUnloaded(ProstheticSelectionModel oldModel)
        {
            // Unregister property and filter changes
            ModelInternal.UnRegisterPropertyChanged(this);
            // Unhooks this view model from the filtering model and each of the six config filters
            // listed by ConfigFilters before the child view models are unloaded.
            ModelInternal.FilteringModel.UnRegisterPropertyChanged(this);
            ConfigFilters.ForEach(f => f.UnRegisterPropertyChanged(this));

            ProstheticTypes.ForEach(vm => vm.Unload());
            ProstheticSubTypes.ForEach(vm => vm.Unload());

            // OnFilterChanged is attached to ActiveConfigFilters.CollectionChanged; detaching it
            // stops filter runs for the unloaded model.
            ModelInternal.FilteringModel.ActiveConfigFilters.CollectionChanged -= OnFilterChanged;

            FilteringViewModel.Unload();
            LibraryInfoViewModel.Unload();
            FilterChipsViewModel.Unload();
        }

        /// <summary>
        /// Builds a new six-element array on every read from the current filtering model, so it
        /// always reflects the model in use at that moment.
        /// </summary>
        private IImplantConfigFilterModel[] ConfigFilters =>
        [
            ModelInternal.FilteringModel.ConnectionGeometryTypeFilter,
            ModelInternal.FilteringModel.FullTextFilter,
            ModelInternal.FilteringModel.PartAngulationFilter,
            ModelInternal.FilteringModel.ScrewChannelAngulationFilter,
            ModelInternal.FilteringModel.ProstheticComponentTypeFilter,
            ModelInternal.FilteringModel.ConnectionIDFilter
        ];

        private void OnFilterChanged(object? o, NotifyCollectionChangedEventArgs e)
        {
            ApplyFiltersAsync().Forget(ApplyFiltersMethodNameString);
        }

        private bool FilterSupplier(IProstheticSupplierTileViewModel viewModel)
        {
            // The supplier filter needs a finished filter run; reading it while MatchingConfigs is
            // null throws ArgumentNullException.
            ArgumentNullException.ThrowIfNull(ModelInternal.MatchingConfigs, $"{nameof(ModelInternal)}.{nameof(ModelInternal.MatchingConfigs)}");

            SupplierModel supplier = ((IViewModelWithModel)viewModel).Model.As<SupplierModel>();

            // A supplier survives when any of its child configs is in the matching set; with
            // favourites on, it also needs at least one favourite prosthetic system.
            bool matches = supplier.ChildConfigs.Any(ModelInternal.MatchingConfigs.Contains);
            if (matches && ShowOnlyFavorites)
            {
                return supplier.ProstheticSystems.Any(s => s.IsFavorite);
            }

            return matches;
        }

        private bool FilterComponentSystem(IComponentSystemTileViewModel viewModel)
        {
            ArgumentNullException.ThrowIfNull(ModelInternal.MatchingConfigs, $"{nameof(ModelInternal)}.{nameof(ModelInternal.MatchingConfigs)}");

            ComponentSystemModel model = ((IViewModelWithModel)viewModel).Model.As<ComponentSystemModel>();

            // A product survives when any child config matches and, if a supplier is selected,
            // that supplier's ProstheticSystems contains it. Example: with supplier S selected, a
            // matching product belonging to another supplier is hidden.
            bool matches =
                model.ChildConfigs.Any(ModelInternal.MatchingConfigs.Contains) &&
                ((SelectedSupplierViewModel == null) ||
                ((IViewModelWithModel)SelectedSupplierViewModel).Model.As<SupplierModel>().ProstheticSystems.Contains(model));

            if (matches && ShowOnlyFavorites)
            {
                // With favourites on, a product that matches the filters is still hidden unless it
                // is itself marked favourite.
                return model.IsFavorite;
            }

            return matches;
        }

        private async Task ApplyFiltersAsync()
        {
            // Skips runs triggered by this method's own edits to ActiveConfigFilters further down.
            if (_noApplyFilterUpdateRightNow)
            {
                return;
            }

            // show hourglass
            using var hourglass = new BackgroundHourGlassHolder();

            // cancel currently executing filtering
            _cancellationTokenSource?.Cancel();
            // Each run owns a fresh token; a later call cancels this one, and the checks after
            // each await make the stale run stop before it touches shared state.
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            // apply all active filters
            var filters = ModelInternal.FilteringModel.ActiveConfigFilters.ToList();
            // The search text counts as a filter even before the full-text filter is active.
            // Example: active filters [PartAngulation] and SearchText "abc" give a local list
            // [PartAngulation, FullText]; with SearchText blank the list stays [PartAngulation].
            if (
                !filters.Contains(ModelInternal.FilteringModel.FullTextFilter) &&
                !string.IsNullOrWhiteSpace(SearchText))
            {
                filters.Add(ModelInternal.FilteringModel.FullTextFilter);
            }

            // Filtering runs on the thread pool; the result is turned into a HashSet so the many
            // Contains checks in the filter methods are cheap.
            HashSet<ImplantConfig> matchingConfigs = await Task.Run(() => _FilteringService
                .FilterEntries(ModelInternal.ChildConfigs, filters.Select(f => f.FilterPredicate), cancellationToken).ToHashSet());
            if (cancellationToken.IsCancellationRequested)
            {
                return; // in case there was another filter attempt in the meantime
            }

            // Stored only if this run was not superseded, so MatchingConfigs always comes from the
            // newest completed filtering.
            ModelInternal.MatchingConfigs = matchingConfigs;

            // Marks each type and subtype as matching or not against the new set; also on the
            // thread pool and stopped early on cancellation.
            await Task.Run(() => ApplyTypeAndSubTypeFilters(cancellationToken));
            if (cancellationToken.IsCancellationRequested)
            {
                return; // in case there was another filter attempt in the meantime
            }

            try
            {
                // The flag covers the edits to ActiveConfigFilters below, which would otherwise
                // call OnFilterChanged and start another run.
                _noApplyFilterUpdateRightNow = true;

                // Records which search string the current results were built from.
                ModelInternal.FilteringModel.FullTextFilter.Set(m => m.AppliedSearchString, SearchText);
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    if (!ModelInternal.FilteringModel.ActiveConfigFilters.Contains(ModelInternal.FilteringModel.FullTextFilter))
                    {
                        ModelInternal.FilteringModel.ActiveConfigFilters.Add(ModelInternal.FilteringModel.FullTextFilter);
                    }
                }
                else
                {
                    ModelInternal.FilteringModel.ActiveConfigFilters.Remove(ModelInternal.FilteringModel.FullTextFilter);
                }

                // The supplier list is refreshed only while no product is chosen; once a product
                // is selected the supplier tiles are left as they are.
                if (SelectedProductViewModel == null)
                {
                    RaisePropertyChanged(nameof(FilteredSupplierViewModels));
                }

                RaisePropertyChanged(nameof(FilteredProductViewModels));
            }
            finally
            {
                _noApplyFilterUpdateRightNow = false;
                // Disposes the source of this run and clears the field, so a later cancel (e.g.
                // from OnModelIsSelectionOngoingChanged) finds nothing to cancel.
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }

            // No auto-selection while the parent reports the prosthetic as not installed or of a
            // different version than installed.
            if (ModelInternal.ParentModel is { IsProstheticNotInstalled: true } or { IsProstheticOfDifferentVersionThanInstalled: true })
            {
                return;
            }

            // At most one auto-selection per run, tried in order: a lone filtered product when
            // none is selected, then a lone matching type, then a lone matching subtype. Example:
            // no product selected and two products left means the type and subtype checks run
            // instead.
            if (SelectedProductViewModel is null &&
                FilteredProductViewModels.FindSingleItemOnlyOrNull() is IProductTileViewModel onlyFilteredProduct)
            {
                SelectedProductViewModel = onlyFilteredProduct;
            }
            else if (GetAutoselectedItemIfPossible(SelectedProstheticType, ProstheticTypes) is IComponentTypeViewModel onlyFilteredTypeViewModel)
            {
                SelectedProstheticType = onlyFilteredTypeViewModel;
            }
            else if (GetAutoselectedItemIfPossible(SelectedProstheticSubType, ProstheticSubTypes) is IComponentSubTypeViewModel onlyFilteredSubTypeViewModel)
            {
                SelectedProstheticSubType = onlyFilteredSubTypeViewModel;
            }
        }

        /// <summary>
        /// Sets IsMatchingCurrentFilters on every type and subtype model, then reorders the view
        /// model lists so matching entries come first.
        /// </summary>
        private void ApplyTypeAndSubTypeFilters(CancellationToken? cancellationToken = default)
        {
            // Requires MatchingConfigs from the filter run that calls this method.
            ArgumentNullException.ThrowIfNull(ModelInternal.MatchingConfigs, $"{nameof(ModelInternal)}.{nameof(ModelInternal.MatchingConfigs)}");

            IReadOnlyCollection<ComponentTypeModel> types = ModelInternal.ComponentTypes;
            if (!types.IsNullOrEmpty())
            {
                foreach (ComponentTypeModel type in types)
                {
                    // A cancelled run returns mid-loop, leaving some flags updated and the list
                    // unsorted; the caller sees the cancellation and stops as well.
                    if (cancellationToken?.IsCancellationRequested == true)
                    {
                        return;
                    }

                    type.Set(type => type.IsMatchingCurrentFilters, type.ChildConfigs.Any(config => ModelInternal.MatchingConfigs.Contains(config)));
                }

                // OrderByDescending on a bool puts true first and keeps the existing order
                // otherwise. Example: [A false, B true, C false] becomes [B, A, C]. The field is
                // written directly, so the same view models are kept and not unloaded.
                _prostheticTypes = _prostheticTypes.OrderByDescending(viewModel => viewModel.IsMatchingCurrentFilters).ToList();
                RaisePropertyChanged(nameof(ProstheticTypes));
            }

            IReadOnlyCollection<ComponentSubTypeModel> subTypes = ModelInternal.ComponentSubTypes;
            if (!subTypes.IsNullOrEmpty())
            {
                foreach (ComponentSubTypeModel subType in subTypes)
                {
                    if (cancellationToken?.IsCancellationRequested == true)
                    {
                        return;
                    }

                    subType.Set(subType => subType.IsMatchingCurrentFilters, subType.ChildConfigs.Any(config => ModelInternal.MatchingConfigs.Contains(config)));
                }

                // Same reordering for subtypes; the notification lets the bound list pick up the
                // new order.
                _prostheticSubTypes = _prostheticSubTypes.OrderByDescending(viewModel => viewModel.IsMatchingCurrentFilters).ToList();
                RaisePropertyChanged(nameof(ProstheticSubTypes));
            }
        }

        private void OnSelectedImplantConfig(object? sender, PropertyChangedEventArgs args)
        {
            // Both parent flags are cleared before the new config is examined, so a previous
            // install or version state does not linger.
            ModelInternal.ParentModel.Set(m => m.IsProstheticNotInstalled, false);
            ModelInternal.ParentModel.Set(m => m.IsProstheticOfDifferentVersionThanInstalled, false);

            // When UpdateSelectedImplantConfig returns false, Refresh is called instead and none
            // of the notifications below are raised.
            if (!UpdateSelectedImplantConfig(ModelInternal.SelectedImplantConfig))
            {
                Refresh();
                return;
            }

            RaisePropertyChanged(nameof(ProstheticTypes));
            RaisePropertyChanged(nameof(ProstheticSubTypes));
            RaisePropertyChanged(nameof(HasSubtypes));
            RaisePropertyChanged(nameof(SelectedProduct));
            RaisePropertyChanged(nameof(SelectedProductViewModel));
            RaisePropertyChanged(nameof(SelectedProstheticType));
            RaisePropertyChanged(nameof(SelectedProstheticSubType));
        }

        /// <summary>
        /// Returns true when the two groups hold different models. Both sides are sorted by hash
        /// code and compared element by element. Example: models {A, B} against view models
        /// wrapping B and A sort identically and give false; {A, B} against only A gives true.
        /// </summary>
        private bool DoNotMatch(IReadOnlyCollection<IComponentNodeModel> models, IEnumerable<IComponentTypeOrSubTypeViewModel> viewModels)
        {
            return !models
                .OrderBy(model => model.GetHashCode())
                .SequenceEqual(viewModels.Select(viewModel => viewModel.Model)
                .OrderBy(m => m.GetHashCode()));
        }

        private void SelectImplantConfig(IComponentNodeModel? model)
        {
            // Blocks a nested call while a selection is already being prompted for or stored.
            if (_noSelectImplantConfigNow)
            {
                return;
            }

            // A node without child configs, or a null node, clears the selected config and
            // returns.
            ImplantConfig? selectedImplantConfig = model?.ChildConfigs.FirstOrDefault();
            if (selectedImplantConfig == null)
            {
                ModelInternal.Set(m => m.SelectedImplantConfig, null);
                return;
            }

            bool? resultOk = null;
            _noSelectImplantConfigNow = true;
            // The DisposableAction clears the flag on every exit from this block, including the
            // early returns and the exception path.
            using (new DisposableAction(() => _noSelectImplantConfigNow = false))
            {
                try
                {
                    // Asks the user whether to load an unsigned library or one with unimplemented
                    // properties; only an explicit false rejects, while null or true carry on.
                    resultOk = selectedImplantConfig.AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties(toothPartTypes: null, false);
                }
                catch (FileUtils.CacheInvalidException ex)
                {
                    // An invalid cache shows a warning and then clears the product selection.
                    WarnUser(ex);
                    ResetSelection();
                    return;
                }

                if (resultOk == false)
                {
                    ResetSelection();
                    return;
                }

                // Re-selecting the config that is already selected changes nothing and raises no
                // model change.
                if (ModelInternal.SelectedImplantConfig == selectedImplantConfig)
                {
                    return;
                }

                ModelInternal.Set(m => m.SelectedImplantConfig, selectedImplantConfig);
            }
        }

        private void WarnUser(FileUtils.CacheInvalidException exception)
        {
            // A ValidConfig on the exception selects the restart message with an information icon;
            // otherwise the unavailable-library message with an exclamation icon.
            bool knownSoftwareVersion = exception.ValidConfig != null;
            string messageTranslationKey = knownSoftwareVersion ? RequiredSoftwareRestartMessageTranslationKey : UnavailableLibraryMessageTranslationKey;
            string titleTranslationKey = knownSoftwareVersion ? RequiredSoftwareRestartTitleTranslationKey : UnavailableLibraryTitleTranslationKey;
            PromptImage promptImage = knownSoftwareVersion ? PromptImage.Information : PromptImage.Exclamation;

            _UIMessagingService.ShowMessageBox(_TranslationService[messageTranslationKey], _TranslationService[titleTranslationKey], PromptOption.OK, promptImage);
        }

        private TViewModel? GetAutoselectedItemIfPossible<TViewModel>(TViewModel? selectedViewModel, IEnumerable<TViewModel> viewModels) where TViewModel : class, IComponentTypeOrSubTypeViewModel
        {
            // Returns null without changing anything when the current selection still matches the
            // filters.
            if (selectedViewModel is { IsMatchingCurrentFilters: true })
            {
                // nothing needs to be changed
                return default;
            }

            // Otherwise considers only entries whose IsMatchingCurrentFilters is true and passes
            // them through FindSingleItemOnlyOrNull.
            return viewModels.FindSingleItemOnlyOrNull(viewModel => viewModel.IsMatchingCurrentFilters);
        }

        private void ResetSelection()
        {
            // Invoke as a task to prevent instant callback
            Dispatcher.BeginInvoke(() =>
            {
                // Clearing runs on the dispatcher at Input priority, after the current selection
                // call has returned; setting the product to null also clears the selected config
                // through SelectImplantConfig.
                IProductTileViewModel? productTileViewModel = null;
                SelectedProductViewModel = null;
                return productTileViewModel;
            }, DispatcherPriority.Input);
        }

        #region Favorites

        /// <summary>
        /// Path-like keys are reduced to the directory name reported by the file system service;
        /// other keys are returned unchanged. If the service throws FileSystemServiceException the
        /// path itself is kept as the key.
        /// </summary>
        private string ConvertToCompatibleFavoriteKey(string favoriteKey)
        {
            string supplierName;

            // The path of the supplier has to be converted to the supplier's name for favorite look-up
            if (favoriteKey.Contains(Path.DirectorySeparatorChar) || favoriteKey.Contains(Path.AltDirectorySeparatorChar))
            {
                try
                {
                    supplierName = _FileSystemService.ToDirectory(favoriteKey).DirectoryName;
                }
                catch (FileSystemServiceException)
                {
                    supplierName = favoriteKey;
                }
            }
            else
            {
                return favoriteKey;
            }

            return supplierName;
        }

        #endregion Favorites

        private void OnModelFilteringModelPropertyChanged(object o, PropertyChangedEventArgs args)
        {
            // Any change on the filtering model refreshes the product tiles and the supplier
            // selection shown.
            RaisePropertyChanged(nameof(FilteredProductViewModels));
            RaisePropertyChanged(nameof(SelectedSupplierViewModel));
        }

        private void OnSelectedComponentSystemChanged(object o, PropertyChangedEventArgs args)
        {
            // Once the product is cleared, all selections and lists that depend on it are reset.
            RaisePropertyChanged(nameof(SelectedProductViewModel));

            if (SelectedProductViewModel == null)
            {
                // Selected type and subtype are cleared before the lists are emptied, so no
                // selection refers to a removed entry.
                ModelInternal.Set(m => m.SelectedType, null);
                ModelInternal.Set(m => m.SelectedSubType, null);

                ModelInternal.Set(m => m.ComponentSubTypes, Array.Empty<ComponentSubTypeModel>());
                ModelInternal.Set(m => m.ComponentTypes, Array.Empty<ComponentTypeModel>());

                ModelInternal.Set(m => m.SelectedImplantConfig, null);

                // Assigning through the setters unloads the old type and subtype view models.
                ProstheticTypes = Array.Empty<IComponentTypeViewModel>();
                ProstheticSubTypes = Array.Empty<IComponentSubTypeViewModel>();
            }
        }

        private void OnModelPropertyChanged(object o, PropertyChangedEventArgs args)
        {
            // A model change can alter both tile lists and the favourites switch, so all three are
            // refreshed.
            RaisePropertyChanged(nameof(FilteredProductViewModels));
            RaisePropertyChanged(nameof(FilteredSupplierViewModels));
            RaisePropertyChanged(nameof(ShowOnlyFavorites));
        }

        private void OnModelSelectedProstheticTypeChanged(object o, PropertyChangedEventArgs args)
        {
            RaisePropertyChanged(nameof(SelectedProstheticType));
        }

        private void OnModelSelectedProstheticSubTypeChanged(object o, PropertyChangedEventArgs args)
        {
            RaisePropertyChanged(nameof(SelectedProstheticSubType));
        }

        private void OnModelIsSelectionOngoingChanged(object o, PropertyChangedEventArgs args)
        {
            // Ending the selection cancels a running filter pass; starting it runs filtering anew.
            if (!ModelInternal.IsSelectionOngoing)
            {
                _cancellationTokenSource?.Cancel(); // stop filtering
            }
            else
            {
                ApplyFiltersAsync().Forget(ApplyFiltersMethodNameString);
            }
        }

        private void InvokeApplyFilters(object? _, PropertyChangedEventArgs args)
        {
            // Any property change routed here simply starts a new filter run, which cancels one
            // already in progress.
            ApplyFiltersAsync().Forget(ApplyFiltersMethodNameString);
        }
    }
}
