/*
 * Exposes an implant supplier's logo file name and display name from its ImplantSupplierModel for
 * a tile, unchanged.
 */
namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

using DentalConfig.ViewModels;

using DentalHelperLib;


public class ImplantSupplierTileViewModel : ViewModelWithModel<ImplantSupplierModel>, IImplantSupplierTileViewModel
{
    public string SupplierLogoPath => ModelInternal.LogoFileName;

    public string SupplierDisplayName => ModelInternal.DisplayName;
}
}
