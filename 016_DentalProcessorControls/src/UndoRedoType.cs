namespace DentalProcessorControls
{
    /// <summary>
    /// Which undo/redo history an undo/redo control of the freeform control serves.
    /// </summary>
    public enum UndoRedoType
    {
        Freeform,
        Anatomic,
    }
}
