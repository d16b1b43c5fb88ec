/*
 * Read-only state for a correct-placement info box: undo/redo information, visibility and touch
 * flags, a settable advanced placement toggle with its availability flags, a command to enter
 * advanced placement, and a temporary-disable flag with help text.
 */
namespace DentalProcessorControls
{
    using DentalHelperLib;
    using System.Windows.Input;

    public interface ICorrectPlacementInfoBoxViewModel
    {
        UndoRedoControlInformation UndoRedoControlInformation { get; }
        bool CorrectPlacementVisible { get; }
        bool TouchScreenWasUsed { get; }
        bool AdvancedPlacement { get; set; }
        bool ShowAdvancedAsCheckbox { get; }
        bool AdvancedPlacementEnabled { get; }
        bool AdvancedPlacementPossible { get; }
        ICommand GoToAdvancedPlacementCommand { get; }
        bool CorrectPlacementTemporarilyDisabled { get; }
        string CorrectPlacementTemporarilyDisabledHelpText { get; }
    }
}
