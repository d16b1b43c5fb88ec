/*
 * After-action callback naming undo or redo and reporting its bool result.
 */
namespace DentalProcessorControls
{
    public delegate void UndoRedoControlAfterEventHandler(bool isUndoOtherwiseRedo, bool result);
}
