using System;
using System.Collections.Generic;
using System.Linq;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalConfig.ComponentModel;
using EnumerableExtensions;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

/// <summary>
/// Loading of the connection selection: the supplier and connection tiles come from the model's
/// suppliers, the platform size tiles from the selected connection.
/// </summary>
public partial class ConnectionSelectionViewModel
{
    private IEnumerable<IPlatformSizeTileViewModel> _platformSizeViewModels = Array.Empty<IPlatformSizeTileViewModel>();
    private ImplantConnectionModel _platformSizesConnection;

    /// <summary>
    /// Tiles of the selected connection's platform sizes, made again only when the connection
    /// changes; none without a connection.
    /// </summary>
    public IEnumerable<IPlatformSizeTileViewModel> PlatformSizeViewModels
    {
        get
        {
            if (_platformSizesConnection != ModelInternal.SelectedConnection)
            {
                _platformSizeViewModels.ForEach(vm => vm.Unload());
                _platformSizesConnection = ModelInternal.SelectedConnection;
                _platformSizeViewModels = (_platformSizesConnection?.PlatformSizes ?? Array.Empty<ImplantConnectionPlatformSizeModel>())
                    .Select(size => ViewModelWithModelFactory.CreateViewModel<IPlatformSizeTileViewModel>(size))
                    .ToList();
            }
            return _platformSizeViewModels;
        }
    }

    protected override void OnModelLoaded()
    {
        FavoritesService.LoadAndApplyFavorites(ModelInternal, ModelInternal.SelectedConnection is { } selectedConnection ? [selectedConnection] : []);

        _supplierViewModels = ModelInternal.Suppliers
            .Select(supplier => (ISupplierTileViewModel)ViewModelWithModelFactory.CreateViewModel<IImplantSupplierTileViewModel>(supplier))
            .ToList();
        _productViewModels = ModelInternal.Suppliers
            .SelectMany(supplier => supplier.Connections)
            .Select(connection => (IProductTileViewModel)ViewModelWithModelFactory.CreateViewModel<IConnectionTileViewModel>(connection))
            .ToList();

        // The selections are kept in the filtering model, so their changes are heard there.
        ModelInternal.FilteringModel.RegisterOnPropertyChanged(this, OnSelectedConnectionChanged, nameof(FilteringModel.SelectedImplantConnection));
        ModelInternal.FilteringModel.RegisterOnPropertyChanged(this, OnSelectedPlatformSizeChanged, nameof(FilteringModel.SelectedPlatformSize));
        ModelInternal.FilteringModel.RegisterOnPropertyChanged(this, OnSelectedSupplierChanged, nameof(FilteringModel.SelectedImplantSupplier));
        ModelInternal.FilteringModel.RegisterOnPropertyChanged(this, OnFilteringModelPropertyChanged);
        ModelInternal.FilteringModel.FullTextConnectionFilter.RegisterOnPropertyChanged(this, OnFullTextFilterChanged);
    }
}
