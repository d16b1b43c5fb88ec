using DentalConfig.ViewModels;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

/// <summary>
/// Tile of one prosthetic component system; it can be marked as favourite.
/// </summary>
public interface IComponentSystemTileViewModel : IProductTileViewModel, IFavoriteViewModel, IViewModelWithModel
{
}
