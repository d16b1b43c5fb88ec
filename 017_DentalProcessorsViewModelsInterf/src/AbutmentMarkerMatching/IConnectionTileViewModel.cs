using DentalConfig.ViewModels;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

/// <summary>
/// Tile of one implant connection; it can be marked as favourite.
/// </summary>
public interface IConnectionTileViewModel : IProductTileViewModel, IFavoriteViewModel, IViewModelWithModel
{
}
