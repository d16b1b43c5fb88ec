/*
 * Before-action callback naming undo or redo, with a ref cancel flag.
 */
namespace DentalProcessorControls
{
    public delegate void UndoRedoControlBeforeEventHandler(bool isUndoOtherwiseRedo, ref bool cancel);
}
