namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// Completed is the zero value and so the default.
/// </summary>
public enum AIDesignStatusInitializationOutcome
{
    Completed,
    Cancelled,
    Failed,
}
