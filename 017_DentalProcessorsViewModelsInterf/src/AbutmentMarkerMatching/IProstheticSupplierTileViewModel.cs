using DentalConfig.ViewModels;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

/// <summary>
/// Tile of one prosthetic supplier of the prosthetic selection.
/// </summary>
public interface IProstheticSupplierTileViewModel : ISupplierTileViewModel, IViewModelWithModel
{
}
