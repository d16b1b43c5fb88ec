/*
 * Selection of an implant connection for a single tooth. On top of the shared product selection it
 * offers platform-size tiles with one selected, a favorites-only toggle and a command to go on to
 * the prosthetic.
 */
using System.Collections.Generic;
using System.Windows.Input;
using DentalConfig.ViewModels;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface IConnectionSelectionViewModel :
    ISingleToothProductSelectionViewModel, IViewModelWithModel
{
    IEnumerable<IPlatformSizeTileViewModel> PlatformSizeViewModels { get; }
    IPlatformSizeTileViewModel SelectedPlatformSizeViewModel { get; set; }
    ICommand NavigateToProstheticCommand { get; }
    bool ShowOnlyFavorites { get; set; }
}
