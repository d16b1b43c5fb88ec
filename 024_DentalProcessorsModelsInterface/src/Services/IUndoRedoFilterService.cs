namespace DentalProcessors.Models.Interface.Services;

/// <summary>
/// Decides whether an object is excluded from undo/redo.
/// </summary>
public interface IUndoRedoFilterService
{
    /// <summary>
    /// Returns <see langword="true"/> when the object should be excluded from undo/redo.
    /// </summary>
    bool ShouldBeExcludedInUndoRedo(ViewerObject viewerObject);
}
