namespace SylaNex.AIFeatures;

/// <summary>
/// Tells whether the treatment open in the host has unsaved changes.
/// </summary>
public interface ITreatmentUnsavedChangesProvider
{
    event Action UnsavedChangesChanged;

    bool HasUnsavedChanges();
}
