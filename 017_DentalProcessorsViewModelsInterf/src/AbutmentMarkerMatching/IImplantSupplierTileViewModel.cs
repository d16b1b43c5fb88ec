using DentalConfig.ViewModels;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

/// <summary>
/// Tile of one implant supplier of the connection selection.
/// </summary>
public interface IImplantSupplierTileViewModel : ISupplierTileViewModel, IViewModelWithModel
{
}
