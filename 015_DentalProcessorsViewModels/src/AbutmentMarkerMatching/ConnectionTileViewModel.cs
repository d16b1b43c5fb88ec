/*
 * Wraps one ImplantConnectionModel as a tile. It passes the model's supplier and connection names
 * and image file names through to the view. IsFavorite is the only writable property. Once a model
 * is loaded, changes to the model's IsFavorite are raised again as this tile's own IsFavorite
 * change, so favorite toggles made elsewhere show up in the tile.
 */
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalConfig.ComponentModel;
using DentalHelperLib;
using GalaSoft.MvvmLight;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

public class ConnectionTileViewModel : 
    ViewModelWithModel<
        ImplantConnectionModel
    >, 
    IConnectionTileViewModel
{
    public string SupplierDisplayName
    {
        get => ModelInternal.SupplierDisplayName;
    }

    public string SupplierLogoPath
    {
        get => ModelInternal.SupplierLogoFileName;
    }

    public string ProductPreviewPath
    {
        get => ModelInternal.ConnectionPreviewFileName;
    }

    public string ProductDisplayName
    {
        get => ModelInternal.ConnectionDisplayName;
    }

    public string ProductFullDisplayName
    {
        // The full name is identical to the short display name.
        get => ProductDisplayName;
    }

    public bool IsFavorite
    {
        get => ModelInternal.IsFavorite;
        set { ModelInternal.Set(m => m.IsFavorite, value); }
    }

    protected override void OnModelLoaded()
    {
        ModelInternal.RegisterOnPropertyChanged(
            this,
            (o, args) =>
            {
                RaisePropertyChanged(nameof(IsFavorite));
            },
            nameof(IsFavorite)
        );
    }
}
