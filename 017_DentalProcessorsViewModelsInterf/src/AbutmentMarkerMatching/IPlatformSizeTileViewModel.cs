using DentalConfig.ViewModels;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

/// <summary>
/// Tile of one platform size of an implant connection.
/// </summary>
public interface IPlatformSizeTileViewModel : IProductTileViewModel, IViewModelWithModel
{
}
