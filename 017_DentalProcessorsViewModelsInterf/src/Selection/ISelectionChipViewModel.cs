using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.Selection;

/// <summary>
/// Chip of a selection (supplier or connection) rather than of a config filter; deleting it resets
/// that selection.
/// </summary>
public interface ISelectionChipViewModel : IChipViewModel, IViewModelWithModel
{
}
