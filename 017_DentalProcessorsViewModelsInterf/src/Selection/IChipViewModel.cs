/*
 * A filter chip's shown text and whether it may be disabled.
 */
namespace DentalProcessors.ViewModels.Interface.Selection;

public interface IChipViewModel
{
    string DisplayInformation { get; }
    bool CanBeDisabled { get; }
}
