namespace SylaNex.AIFeatures;

/// <summary>
/// Used when the host passes no provider: there are never unsaved changes.
/// </summary>
internal class DefaultTreatmentUnsavedChangesProvider : ITreatmentUnsavedChangesProvider
{
    public event Action UnsavedChangesChanged { add { } remove { } }

    public bool HasUnsavedChanges() => false;
}
