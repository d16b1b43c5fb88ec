/*
 * Drives the picker for an implant connection and its platform size for one tooth. It holds
 * product (connection) tiles and supplier tiles and shows only the tiles that pass the active
 * filters. Every property reads or writes ImplantConnectionSelectionModel or its FilteringModel.
 * Choosing a connection or a platform size also updates the ConnectionIDFilter, so the filter
 * state follows the selection. Private handlers re-raise change notifications for the derived
 * properties when the model or filters change. Unloading the model detaches this view model from
 * the filtering model and from the full-text filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DentalGUIHelper;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalProcessors.Models.Interface.Services.Favorites;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalConfig.ComponentModel;
using DentalConfig.TypeExtensions;
using DentalHelperLib;
using GalaSoft.MvvmLight;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

public partial class ConnectionSelectionViewModel : 
    ViewModelWithModel<
        ImplantConnectionSelectionModel
    >, 
    IConnectionSelectionViewModel
{
    private 
        ILibraryFavoritesService<
            ImplantConnectionModel
        > 
        FavoritesService;

    private IViewModelWithModelFactoryService ViewModelWithModelFactory;
    private ICommand _clearTextCommand;
    private ICommand _navigateToProstheticCommand;
    private ICommand _confirmSelectionCommand;

    /// <summary>
    /// Both tile collections start as empty arrays, so the LINQ getters below enumerate nothing
    /// instead of failing on null.
    /// </summary>
    private IEnumerable<IProductTileViewModel> _productViewModels;

    private IEnumerable<ISupplierTileViewModel> _supplierViewModels;

    private ConnectionFilterChipsViewModel _filterChipsViewModel;

    public ConnectionSelectionViewModel(
        ILibraryFavoritesService<
            ImplantConnectionModel
        > FavoritesService,
        IViewModelWithModelFactoryService ViewModelWithModelFactory
    )
    {
        this.FavoritesService = FavoritesService;
        this.ViewModelWithModelFactory = ViewModelWithModelFactory;

        _productViewModels = new IProductTileViewModel[] { };
        _supplierViewModels = new ISupplierTileViewModel[] { };
    }

    public string ToothNumber
    {
        get => ModelInternal.ParentModel.Tooth.ToothNumberForDisplay;
    }

    public object SelectedProduct
    {
        get => ModelInternal.SelectedPlatformSize;
    }

    public IProductTileViewModel SelectedProductViewModel
    {
        // Finds the tile whose Model is the selected connection by reference. It returns null when
        // there is no selection or when no tile wraps that model.
        get =>
            ModelInternal.SelectedConnection is not null
                ? _productViewModels
                    .OfType<IConnectionTileViewModel>()
                    .FirstOrDefault(vm => vm.Model == ModelInternal.SelectedConnection)
                : null;
        set
        {
            var connectionViewModel = value is not null ? value.As<IConnectionTileViewModel>() : null;

            // Picking a connection always clears the platform size, because a size chosen for the
            // previous connection would not belong to the new one.
            ModelInternal.Set(
                m => m.SelectedConnection,
                connectionViewModel is not null
                    ? connectionViewModel.Model
                    : null).Set(m => m.SelectedPlatformSize, (ImplantConnectionPlatformSizeModel)null);

            // With no connection, the connection filter is taken out of the active set rather than
            // left holding a stale connection.
            if (connectionViewModel is null)
            {
                ModelInternal.FilteringModel.ActiveConfigFilters.Remove(
                    ModelInternal.FilteringModel.ConnectionIDFilter
                );
            }
            else
            {
                // The shared ConnectionIDFilter object is updated in place, so any holder of that
                // filter sees the new connection with no platform size yet.
                ModelInternal.FilteringModel.ConnectionIDFilter
                    .Set(m => m.ImplantConnection, ModelInternal.SelectedConnection)
                    .Set(m => m.PlatformSize, (ImplantConnectionPlatformSizeModel)null);

                // The Contains check keeps the filter in ActiveConfigFilters only once when the
                // selection moves from one connection to another.
                if (
                    !ModelInternal.FilteringModel.ActiveConfigFilters.Contains(
                        ModelInternal.FilteringModel.ConnectionIDFilter
                    )
                )
                {
                    ModelInternal.FilteringModel.ActiveConfigFilters.Add(
                        ModelInternal.FilteringModel.ConnectionIDFilter
                    );
                }
            }
        }
    }

    public ISupplierTileViewModel SelectedSupplierViewModel
    {
        // Matches the selected supplier model by reference; it returns null if no supplier is
        // selected or no tile wraps it.
        get =>
            _supplierViewModels
                .OfType<IImplantSupplierTileViewModel>()
                .Where(vm => vm.Model == ModelInternal.SelectedSupplier)
                .FirstOrDefault();
        set
        {
            ModelInternal
                .Set(
                    m => m.SelectedSupplier,
                    value is not null ? value.As<IImplantSupplierTileViewModel>().Model : null
                );
        }
    }

    public string SearchText
    {
        get => ModelInternal.FilteringModel.FullTextConnectionFilter.SearchString;
        set
        {
            ModelInternal.FilteringModel.FullTextConnectionFilter.Set(m => m.SearchString, value);
        }
    }

    public ICommand ClearSearchTextCommand
    {
        get
        {
            // Each command is built on first access and cached, so bindings keep getting the same
            // instance.
            return _clearTextCommand
                ?? (_clearTextCommand = new RelayCommand(o =>
                    {
                        SearchText = string.Empty;
                    }));
        }
    }

    public ICommand NavigateToProstheticCommand
    {
        get
        {
            return _navigateToProstheticCommand
                ?? (_navigateToProstheticCommand =
                    new RelayCommand(
                        o =>
                        {
                            // Ends this step and starts prosthetic selection on the parent model.
                            // The second lambda allows this only once a connection is selected.
                            ModelInternal.Set(m => m.IsSelectionOngoing, false);
                            ModelInternal.ParentModel.ProstheticSelectionModel.Set(
                                m => m.IsSelectionOngoing,
                                true
                            );
                        },
                        o => ModelInternal.SelectedConnection is not null
                    ));
        }
    }

    public ICommand ConfirmSelectionCommand
    {
        get
        {
            return _confirmSelectionCommand
                ?? (_confirmSelectionCommand = new RelayCommand(o =>
                    {
                        ModelInternal.Set(m => m.IsSelectionOngoing, false);
                    }));
        }
    }

    public IEnumerable<IProductTileViewModel> FilteredProductViewModels
    {
        // This is a deferred query that runs again on every enumeration. Raising a change for this
        // property makes bound views call FilterConnection again with the current state.
        get =>
            _productViewModels
                .OfType<IConnectionTileViewModel>()
                .Where(vm => FilterConnection(vm));

    }

    public IEnumerable<ISupplierTileViewModel> FilteredSupplierViewModels
    {
        get =>
            _supplierViewModels
                .OfType<IImplantSupplierTileViewModel>()
                .Where(o => ModelInternal.FilteringModel.FullTextConnectionFilter.SupplierFilterPredicate(
                    o.Model.As<ImplantSupplierModel>()));
    }

    public IFilterChipsViewModel FilterChipsViewModel
    {
        // Created lazily from the factory with the same FilteringModel, so the chips and this view
        // model share one filter state.
        get =>
            _filterChipsViewModel
                ?? (_filterChipsViewModel =
                    ViewModelWithModelFactory.CreateViewModel<ConnectionFilterChipsViewModel>(
                        ModelInternal.FilteringModel
                    ));
    }

    public IPlatformSizeTileViewModel SelectedPlatformSizeViewModel
    {
        get =>
            ModelInternal.SelectedPlatformSize is not null
                ? PlatformSizeViewModels.FirstOrDefault(vm =>
                    vm.Model == ModelInternal.SelectedPlatformSize
                )
                : null;
        set
        {
            // Clearing the size resets both the selection and the filter's platform size but keeps
            // the connection, so the filter goes back to matching on connection alone.
            if (value is null)
            {
                ModelInternal.Set(m => m.SelectedPlatformSize, (ImplantConnectionPlatformSizeModel)null);
                ModelInternal.FilteringModel.ConnectionIDFilter.Set(
                    m => m.PlatformSize,
                    (ImplantConnectionPlatformSizeModel)null
                );
                return;
            }
            ModelInternal.Set(m => m.SelectedPlatformSize, value.Model);
            // This step reads ModelInternal.SelectedPlatformSize after the line above has set it,
            // so the filter receives the size just chosen.
            ModelInternal.FilteringModel.ConnectionIDFilter.Set(m => m.PlatformSize, ModelInternal.SelectedPlatformSize);
        }
    }

    public bool ShowOnlyFavorites
    {
        get => ModelInternal.ShowOnlyFavorites;
        set
        {
            ModelInternal.Set(m => m.ShowOnlyFavorites, value);
            // FilterConnection reads ShowOnlyFavorites, so the filtered product list has to be
            // re-queried after the flag changes.
            RaisePropertyChanged(nameof(FilteredProductViewModels));
        }
    }

    protected override void OnModelUnloaded(ImplantConnectionSelectionModel oldModel)
    {
        ModelInternal.FilteringModel.UnRegisterPropertyChanged(this);
        ModelInternal.FilteringModel.FullTextConnectionFilter.UnRegisterPropertyChanged(this);
    }

    /// <summary>
    /// A tile must pass all three checks. The first is the supplier: when supplier "A" is selected,
    /// a tile whose SupplierDisplayName is "B" is rejected. The second is the favorites flag, and
    /// the last is the full-text connection predicate.
    /// </summary>
    private bool FilterConnection(
        IConnectionTileViewModel viewModel
    )
    {
        var selectedsupplier = ModelInternal.SelectedSupplier;

        // Suppliers are compared by display name, not by model reference. Two suppliers with the
        // same DisplayName would therefore both match.
        if (selectedsupplier != null && viewModel.SupplierDisplayName != selectedsupplier.DisplayName)
            return false;

        if (ShowOnlyFavorites && !viewModel.IsFavorite)
            return false;

        return ModelInternal.FilteringModel.FullTextConnectionFilter.ConnectionFilterPredicate(viewModel.Model.As<ImplantConnectionModel>());

    }

    private void OnFilteringModelPropertyChanged(object o, PropertyChangedEventArgs args)
    {
        // A filter change can affect both tile lists and the favorites flag, so all three are
        // re-raised.
        RaisePropertyChanged(nameof(FilteredProductViewModels));
        RaisePropertyChanged(nameof(FilteredSupplierViewModels));
        RaisePropertyChanged(nameof(ShowOnlyFavorites));
    }

    private void OnSelectedConnectionChanged(object o, PropertyChangedEventArgs e)
    {
        // Every view of the selection depends on the selected connection, so all four are
        // re-raised together.
        RaisePropertyChanged(nameof(SelectedProductViewModel));
        RaisePropertyChanged(nameof(PlatformSizeViewModels));
        RaisePropertyChanged(nameof(SelectedPlatformSizeViewModel));
        RaisePropertyChanged(nameof(SelectedProduct));
    }

    private void OnSelectedPlatformSizeChanged(object o, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(SelectedProductViewModel));
        RaisePropertyChanged(nameof(PlatformSizeViewModels));
        RaisePropertyChanged(nameof(SelectedPlatformSizeViewModel));
        RaisePropertyChanged(nameof(SelectedProduct));
    }

    private void OnSelectedSupplierChanged(object o, PropertyChangedEventArgs e)
    {
        // The product list depends on the supplier through FilterConnection; the supplier list
        // does not.
        RaisePropertyChanged(nameof(FilteredProductViewModels));
        RaisePropertyChanged(nameof(SelectedSupplierViewModel));
    }

    private void OnFullTextFilterChanged(object o, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(FilteredSupplierViewModels));
        RaisePropertyChanged(nameof(FilteredProductViewModels));
        RaisePropertyChanged(nameof(SearchText));
    }
}
