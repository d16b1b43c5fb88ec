/*
 * Presents a platform size model as tile data: the supplier's name and logo file, plus the
 * platform size as the product name and connection preview file.
 */
using System.Windows;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;


namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

internal class PlatformSizeTileViewModel : ViewModelWithModel<ImplantConnectionPlatformSizeModel>, IPlatformSizeTileViewModel
{
    public string SupplierDisplayName => ModelInternal.SupplierDisplayName;
    public string SupplierLogoPath => ModelInternal.SupplierLogoFileName;

    public string ProductDisplayName => ModelInternal.PlatformSizeDisplayName;
    /// <summary>
    /// The full product name is simply the short display name, with nothing added.
    /// </summary>
    public string ProductFullDisplayName => ProductDisplayName;
    public string ProductPreviewPath => ModelInternal.ConnectionPreviewFileName;
}
